using System;
using BinderService;
using Xunit;

namespace LibraryTests
{
    /// <summary>One binder-service stand-in, started in-process on a free port, for all tests of the collection.</summary>
    public class BinderServerFixture : IDisposable
    {
        public const string TeamId = "6a1b2c3d4e5f60718293a4b5";
        public const string Email = "ann@example.com";
        public const string Password = "ann-password";
        public const string HmacKey = "ann-hmac-key";

        public BinderServerFixture()
        {
            Server = new BinderServer();
            // Port 0 lets the operating system pick a free port; Url reads the bound address from
            // the server.
            Server.Start(0);
        }

        public BinderServer Server { get; }
        public string Url => Server.BaseUrl;

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("binder service")]
    public class BinderServiceCollection : ICollectionFixture<BinderServerFixture>
    {
    }
}
