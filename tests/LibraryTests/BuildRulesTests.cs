/*
 * Checks rules that hold without a server. These are the HMAC authorization header's format and
 * signature, the refusal of malformed ids before any request, and how ResponseBase.HasError is
 * derived.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Xunit;

namespace LibraryTests
{
    public class BuildRulesTests
    {
        [Fact]
        public void HmacHeaderSignsEveryHeaderBeforeIt()
        {
            var provider = new HmacAuthenticationProvider("http://127.0.0.1:5000", "ann@example.com", "secret-key", "0123456789abcdef01234567");
            var headers = provider.CreateHeaders("GET", contentType: "application/json");

            var auth = headers["authorization"];
            Assert.StartsWith("Signature keyId=\"ann@example.com\",algorithm=\"hmac-sha512\"", auth);
            Assert.Contains("headers=\"x-must-collect date host x-fhc-team-id content-type\"", auth);

            // Rebuilds the signed text: every header but authorization, as "name: value" in
            // enumeration order, joined by newlines. That order must match the order listed in the
            // headers parameter.
            var signed = string.Join("\n", headers.Where(h => h.Key != "authorization").Select(h => h.Key.ToLowerInvariant() + ": " + h.Value));
            var expected = Convert.ToBase64String(new HMACSHA512(Encoding.UTF8.GetBytes("secret-key")).ComputeHash(Encoding.UTF8.GetBytes(signed)));
            Assert.EndsWith("signature=\"" + expected + "\"", auth);
            // The host header carries only the host, without the URL's port.
            Assert.Equal("127.0.0.1", headers["host"]);
            Assert.Equal("0123456789abcdef01234567", headers["x-fhc-team-id"]);
        }

        [Fact]
        public void BadIdsAreRefusedBeforeAnyRequest()
        {
            // Nothing listens on port 1: a request would fail with another exception.
            var client = new ApiClient(new NoOpAuthenticationProvider("http://127.0.0.1:1"));
            Assert.Throws<ArgumentException>(() => client.GetBinders("not-a-team"));
            Assert.Throws<ArgumentNullException>(() => client.GetBinders(" "));
            // The id is the accepted 24-character form with its last character changed to a
            // non-hex one.
            Assert.Throws<ArgumentException>(() => client.GetTemplate("0123456789abcdef0123456z"));
            Assert.Throws<ArgumentException>(() => client.IsUserInRole("0123456789abcdef01234567", "coordinator", "0123456789abcdef01234567"));
            Assert.Throws<ArgumentException>(() => client.IsUserInRole("0123456789abcdef01234567", "0123456789abcdef01234567", "erin-walsh"));
            // A team id that is too short is refused by the provider's constructor.
            Assert.Throws<ArgumentException>(() => new HmacAuthenticationProvider("http://x", "u", "k", "short"));
        }

        [Fact]
        public void HasErrorFollowsErrorMessageOrStatus()
        {
            Assert.False(new ResponseBase().HasError);
            Assert.False(new ResponseBase { StatusCode = 399 }.HasError);
            Assert.True(new ResponseBase { StatusCode = 400 }.HasError);
            Assert.True(new ResponseBase { Error = "Conflict" }.HasError);
            Assert.True(new ResponseBase { Message = "bad" }.HasError);
            // A message of only whitespace is not an error; status 400 and above is.
            Assert.False(new ResponseBase { Message = "  " }.HasError);
        }
    }
}
