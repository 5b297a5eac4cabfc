/*
 * Tests for two HTTP clients against a BinderServer that BinderFixture starts once per test class
 * and stops after the last test. Every request is signed by an HMAC provider for one fixed user
 * and key. Because the server keeps its data between tests, each test uses its own study name. The
 * checks cover starting the same study twice, filing documents and roles, the life of a signature
 * request, and refusal of a body that is not JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BinderService;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Newtonsoft.Json;
using Xunit;

namespace QueueTests
{
    public class BinderFixture : IDisposable
    {
        public readonly BinderServer Server = new BinderServer();

        public BinderFixture() => Server.Start(0);

        public void Dispose() => Server.Stop();
    }

    public class MiddlewareTests : IClassFixture<BinderFixture>
    {
        private const string Team = "6a1b2c3d4e5f60718293a4b5";
        private const string Ann = "5f0c1a2b3c4d5e6f7a8b9c01";
        private readonly IAuthenticationProvider signer;

        public MiddlewareTests(BinderFixture fixture)
        {
            // xUnit builds a new class instance per test, so each test gets its own signer but the
            // same server, whose address comes from Server.BaseUrl.
            signer = new HmacAuthenticationProvider(fixture.Server.BaseUrl, "ann@example.com", "ann-hmac-key");
        }

        [Fact]
        public void MiddlewareClient_StartsAStudyAndFilesItsDocumentAndRoles()
        {
            var middleware = new MiddlewareApiClient(signer);

            var study = middleware.StudyStartup(Team, new { name = "Study 042", sponsor = "Acme" });
            var document = middleware.StudyDocument(Team, (string)study.Data["id"], "protocol.pdf", "Regulatory", new byte[] { 1, 2, 3 });
            var roles = middleware.RoleManagement(Team, new { email = "ann@example.com", roles = new[] { "Monitor" } }, null);
            // Starting again with the same name and no sponsor must return the first study's id
            // and keep its sponsor and the document filed in between.
            var again = middleware.StudyStartup(Team, new { name = "Study 042" });

            Assert.Equal(201, study.StatusCode);
            Assert.Equal(201, document.StatusCode);
            Assert.Equal(new[] { "Monitor" }, roles.Data["roles"].ToObject<string[]>());
            Assert.Equal(study.Data["id"], again.Data["id"]);
            Assert.Equal("Acme", (string)again.Data["sponsor"]);
            Assert.Equal("protocol.pdf", (string)again.Data["documents"].Single()["name"]);
        }

        [Fact]
        public void ApiClient_StartsAStudyAndManagesItsSignatureRequests()
        {
            var api = new ApiClient(signer);

            // The V2 call wraps the study under StudyStartup; its id is the case id used by every
            // later call in this test.
            var caseId = (string)api.StudyStartupV2(Team, new { name = "Study 043" }).StudyStartup["id"];
            var restarted = api.StudyStartup(Team, new { name = "Study 043", sites = new[] { "London" } });
            var requested = api.SignatureRequests(Team, caseId, new List<SignatureRequestModel> { new SignatureRequestModel { UserId = Ann, Reason = SignatureReason.Review } });
            var id = requested.Signatures.Single().Id;
            // The update changes the reason from Review to Approval on the one request just
            // created.
            var updated = api.UpdateSignatureRequests(Team, caseId, new List<UpdateSignatureRequestModel> { new UpdateSignatureRequestModel { Id = id, Reason = SignatureReason.Approval } });
            var cancelled = api.CancelSignatureRequests(Team, caseId, new List<string> { id });
            var roles = api.RoleManagement(Team, new { email = "ann@example.com", roles = new[] { "Reviewer" } }, null);
            var document = api.StudyDocument(Team, caseId, "consent.pdf", "Consent", new byte[] { 4, 5 });

            Assert.Equal(caseId, (string)restarted.StudyStartup["id"]);
            Assert.Equal(SignatureReason.Approval, updated.Signatures.Single().Reason);
            Assert.Equal(1, cancelled.CancelledRequestCount);
            // ApiClient nests the role result under RoleManagement, whereas MiddlewareApiClient
            // returns Data directly.
            Assert.Equal(new[] { "Reviewer" }, roles.RoleManagement.Data["roles"].ToObject<string[]>());
            Assert.Equal("consent.pdf", (string)document.Data["name"]);
        }

        /// <summary>
        /// Both a success and an error status must throw, so the JSON check does not depend on
        /// StatusCode; ThrowsAny also accepts subclasses of JsonException.
        /// </summary>
        [Theory]
        [InlineData(200)]
        [InlineData(422)]
        public void ValidateJsonResponse_RefusesABodyThatIsNotJson(int status)
        {
            var api = new ApiClient(signer);

            Assert.ThrowsAny<JsonException>(() => api.ValidateJsonResponse("<html>Bad Gateway</html>", new ResponseBase { StatusCode = status }));
        }
    }
}
