using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Xunit;
using static LibraryTests.BinderServerFixture;

namespace LibraryTests
{
    /// <summary>Library jobs L1 to L8 through ApiClient against the binder-service stand-in.</summary>
    [Collection("binder service")]
    public class LibraryJobTests
    {
        private readonly BinderServerFixture fixture;
        private readonly ApiClient client;

        public LibraryJobTests(BinderServerFixture fixture)
        {
            this.fixture = fixture;
            // Signing in happens in the provider's constructor, which throws
            // ApiAuthenticationException on failure, as LibraryErrorTests shows.
            client = new ApiClient(new JWTAuthenticationProvider(fixture.Url, Email, Password));
        }

        /// <summary>
        /// The GUID suffix keeps names unique, since a duplicate binder name in the team is refused
        /// with 409.
        /// </summary>
        private string NewBinder(string name) => client.CreateBinder(TeamId, name + " " + Guid.NewGuid().ToString("N")).Binder.Id;

        [Fact]
        public void L1_SignInWithEmailAndPassword()
        {
            Assert.True(client.IsAuthenticated);
            Assert.Equal("Ann", client.UserFirstName);
            Assert.Equal("Archer", client.UserLastName);
        }

        [Fact]
        public void L2_SignedRequestsAreAccepted()
        {
            var hmac = new ApiClient(new HmacAuthenticationProvider(fixture.Url, Email, HmacKey, TeamId));

            Assert.Equal(200, hmac.GetBinders(TeamId).StatusCode);
            Assert.Contains(hmac.GetTeams().Teams, t => t.Id == TeamId);
        }

        [Fact]
        public void L3_AccessTokenAndNoOpProviders()
        {
            // Lifts the token a JWT sign-in puts in its headers and reuses it through the
            // access-token provider.
            var token = new JWTAuthenticationProvider(fixture.Url, Email, Password).CreateHeaders("GET")["x_access_token"];
            Assert.True(new ApiClient(new AccessTokenAuthenticationProvider(fixture.Url, Email, token)).IsAuthenticated);

            var noOp = new ApiClient(new NoOpAuthenticationProvider(fixture.Url));
            var failed = 0;
            noOp.AuthenticationFailed += (s, e) => failed++;
            Assert.Equal(401, noOp.GetCurrentUser().StatusCode);
            // The 401 raised AuthenticationFailed exactly once.
            Assert.Equal(1, failed);
        }

        [Fact]
        public void L4_CurrentUserAndIdentityProvider()
        {
            var me = client.GetCurrentUser();
            Assert.Equal(Email, me.User.Email);
            Assert.Equal("Ann", me.User.Profile.FirstName);

            var idp = client.GetIdentityProvider(Email);
            Assert.False(idp.HasError);
            Assert.False(idp.IsRemote);
        }

        [Fact]
        public void L5_TeamsAndTheirUsers()
        {
            Assert.Contains(client.GetTeams().Teams, t => t.Id == TeamId && t.Name == "Site A");
            Assert.True(client.IsUserInTeam(TeamId, email: Email).Exists);

            var email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // A fresh address is unknown until invited, so the lookup returns null.
            Assert.Null(client.GetUserIdFromEmail(TeamId, email));
            Assert.Equal(email, client.InviteUsers(TeamId, new List<string> { email }).Users.Single().Email);
            var userId = client.GetUserIdFromEmail(TeamId, email);
            Assert.NotNull(userId);

            // Page 1 with page size 1, filtered on the domain. The signed-in user and the invited
            // user both match, and with one item per page the page count equals the record count.
            var page = client.GetTeamUsers(TeamId, 1, 1, "@example.com");
            Assert.Single(page.Items);
            Assert.True(page.RecordCount >= 2);
            Assert.Equal(page.RecordCount, page.PageCount);

            var roleId = client.CreateRole(TeamId, "Role " + Guid.NewGuid().ToString("N")).Role.Id;
            client.AssignUsersToRole(TeamId, roleId, new List<string> { userId });
            // Revoking answers with the user and the roles it removed, so the single role assigned
            // above comes back.
            var revoked = client.RevokeAllPermissionsAndRoles(TeamId, userId);
            Assert.Equal(200, revoked.StatusCode);
            Assert.Equal(email, revoked.Subject.Email);
            Assert.Equal(roleId, revoked.Roles.Single().Id);
            Assert.False(client.IsUserInRole(TeamId, roleId, userId).Exists);

            Assert.Equal(200, client.RemoveUserFromTeam(TeamId, userId).StatusCode);
            Assert.False(client.IsUserInTeam(TeamId, userId: userId).Exists);
        }

        [Fact]
        public void L6_Binders()
        {
            var name = "Binder " + Guid.NewGuid().ToString("N");
            var created = client.CreateBinder(TeamId, name);
            Assert.Equal(200, created.StatusCode);
            Assert.True(client.DoesBinderExist(TeamId, name).Exists);

            Assert.Equal(name + " renamed", client.RenameBinder(TeamId, created.Binder.Id, name + " renamed").Binder.Name);
            Assert.Contains(client.GetBinders(TeamId).Binders, b => b.Id == created.Binder.Id && b.Name == name + " renamed");
            // "Study 001" is the seeded binder of the same team, so the rename clashes.
            Assert.Equal(409, client.RenameBinder(TeamId, created.Binder.Id, "Study 001").StatusCode);

            Assert.Equal(200, client.DeleteBinder(TeamId, created.Binder.Id, "test over").StatusCode);
            Assert.False(client.DoesBinderExist(TeamId, name + " renamed").Exists);
            // The binder is already deleted, so a second delete finds nothing.
            Assert.Equal(404, client.DeleteBinder(TeamId, created.Binder.Id, "again").StatusCode);
            // Nothing listens on port 1: the listing gets no reply.
            Assert.True(new ApiClient(new NoOpAuthenticationProvider("http://127.0.0.1:1")).DoesBinderExist(TeamId, name).HasError);
        }

        [Fact]
        public void L7_FoldersAndBrowsing()
        {
            var binderId = NewBinder("Folders");
            var top = client.CreateFolder(TeamId, binderId, null, "Top").Folder;
            var sub = client.CreateFolder(TeamId, binderId, top.Id, "Sub").Folder;
            // The lookup ignores case ("sub" finds "Sub") and only checks the given parent, so at
            // the root "Sub" is not found.
            Assert.True(client.DoesFolderExist(TeamId, binderId, top.Id, "sub").Exists);
            Assert.False(client.DoesFolderExist(TeamId, binderId, null, "Sub").Exists);

            Assert.Equal("Renamed", client.RenameFolder(TeamId, binderId, sub.Id, "Renamed").Folders.Single().Name);
            var other = client.CreateFolder(TeamId, binderId, top.Id, "Other").Folder;
            // A sibling already has that name.
            Assert.Equal(409, client.RenameFolder(TeamId, binderId, other.Id, "Renamed").StatusCode);

            // The JSON tree creates "01 Trial" at the root with "01.01 Protocol" inside it.
            var tree = client.UploadFolderStructure(TeamId, binderId, null, "[{\"name\":\"01 Trial\",\"items\":[{\"name\":\"01.01 Protocol\"}]}]");
            Assert.Equal("01.01 Protocol", tree.Tree.Single().Items.Single().Name);

            client.UploadDocument(TeamId, binderId, sub.Id, null, "a.pdf", "a", new byte[] { 1, 2, 3 });
            var root = client.BrowseBinder(TeamId, binderId).Root;
            // Only top-level folders are listed; sorting removes any dependence on the server's
            // order.
            Assert.Equal(new[] { "01 Trial", "Top" }, root.Items.Select(i => i.Name).OrderBy(n => n).ToArray());
            Assert.Equal(new[] { "Other", "Renamed" }, client.Browse(TeamId, top.Id, ObjectTypeEnum.Folder).Root.Items.Select(i => i.Name).OrderBy(n => n).ToArray());
            // Documents are left out unless includeDocs is set, so the folder looks empty.
            Assert.Empty(client.BrowseFolder(TeamId, sub.Id).Root.Items);
            Assert.Equal("a", client.BrowseFolder(TeamId, sub.Id, includeDocs: true).Root.Items.Single().Name);

            var deleted = client.DeleteFolder(TeamId, binderId, top.Id, "test over");
            // Deleting Top removes Top, Renamed and Other, and the one document inside Renamed.
            Assert.Equal(3, deleted.Result.FolderDeleteCount);
            Assert.Equal(1, deleted.Result.DocumentDeleteCount);
            Assert.Equal(new[] { "01 Trial" }, client.BrowseBinder(TeamId, binderId).Root.Items.Select(i => i.Name).ToArray());
        }

        [Fact]
        public void L8_Documents()
        {
            var binderId = NewBinder("Documents");
            var folderId = client.CreateFolder(TeamId, binderId, null, "Inbox").Folder.Id;
            // The non-ASCII character checks that downloaded bytes match exactly.
            var bytes = Encoding.UTF8.GetBytes("%PDF-1.4 report é");
            var doc = client.UploadDocument(TeamId, binderId, folderId, null, "report 1.pdf", "Monthly Report", bytes).Document;
            Assert.Equal(1, doc.Version);
            Assert.Equal("Monthly Report", doc.Title);
            // Passing the existing document id uploads a new version instead of a new document.
            var v2 = client.UploadDocument(TeamId, binderId, folderId, doc.Id, "report 2.pdf", "report 2", new byte[] { 9, 8 }, "printer").Document;
            Assert.Equal(2, v2.Version);

            var first = client.DownloadDocument(TeamId, binderId, doc.Id, 1);
            Assert.Equal(bytes, first.Buffer);
            Assert.Equal("report 1.pdf", first.FileName);
            // With no version given, the latest version (2) is downloaded.
            Assert.Equal("report 2.pdf", client.DownloadDocument(doc.Id).FileName);
            Assert.Equal(1, client.GetDocumentInfo(TeamId, doc.Id, 1).Document.Version);

            var target = NewBinder("Target");
            Assert.Equal(target, client.MoveDocument(doc.Id, target, null).documents.Single().BinderId);
            // Moving with a null folder leaves the document with no folder in its target binder.
            Assert.Null(client.GetDocumentInfo(TeamId, doc.Id, 2).Document.FolderId);
            Assert.Equal("final", client.RenameDocument(doc.Id, "final").Documents.Single().Title);
            var expiry = new DateTime(2030, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            // Compared in UTC, since the returned value may come back in another kind.
            Assert.Equal(expiry, client.UpdateExpirationDate(doc.Id, expiry).Documents.Single().ExpirationDate.Value.ToUniversalTime());
            Assert.True(client.UpdateDocumentPIIFlag(doc.Id, true).Documents.Single().HasPII);

            var other = client.UploadDocument(TeamId, target, null, null, "b.txt", "b", new byte[] { 7 }).Document;
            Assert.All(client.UpdateDocumentsPIIFlag(new List<string> { doc.Id, other.Id }, false).Documents, d => Assert.False(d.HasPII));
            Assert.Equal(200, client.DeleteDocument(other.Id, "test over").StatusCode);
            // One of the two documents is already deleted; the bulk delete still answers 200.
            Assert.Equal(200, client.DeleteDocuments(new List<string> { doc.Id, other.Id }, "test over").StatusCode);
            Assert.Equal(404, client.GetDocumentInfo(TeamId, doc.Id).StatusCode);
        }
    }

    /// <summary>The error paths the jobs rest on.</summary>
    [Collection("binder service")]
    public class LibraryErrorTests
    {
        private readonly BinderServerFixture fixture;

        public LibraryErrorTests(BinderServerFixture fixture) => this.fixture = fixture;

        [Fact]
        public void UnknownTokenRaisesAuthenticationFailed()
        {
            var client = new ApiClient(new AccessTokenAuthenticationProvider(fixture.Url, Email, "at.bm9ib2R5QGV4YW1wbGUuY29t.4102444800.x"));
            var failed = 0;
            client.AuthenticationFailed += (s, e) => failed++;

            Assert.Equal(401, client.GetBinders(TeamId).StatusCode);
            Assert.Equal(1, failed);
            // After the 401 the client reports itself signed out.
            Assert.False(client.IsAuthenticated);
        }

        [Fact]
        public void UnconfirmedUserIsRefused()
        {
            // The failure surfaces from the provider's constructor, so no ApiClient is ever built.
            var e = Assert.Throws<ApiAuthenticationException>(() => new JWTAuthenticationProvider(fixture.Url, "bob@example.com", "bob-password"));
            Assert.Equal(ApiAuthenticationException.ApiAuthenticationErrorCode.UserIsNotConfirmed, e.ErrorCode);
        }

        [Fact]
        public void MissingSignInArgumentsAreRefused()
        {
            var e = Assert.Throws<ApiAuthenticationException>(() => new JWTAuthenticationProvider(fixture.Url, Email, " "));
            Assert.Equal(ApiAuthenticationException.ApiAuthenticationErrorCode.InvalidConnectionArguments, e.ErrorCode);
        }

        [Fact]
        public void TamperedHmacSignatureIsRefused()
        {
            // The same user and team signed with a different key.
            var client = new ApiClient(new HmacAuthenticationProvider(fixture.Url, Email, "not-" + HmacKey, TeamId));

            Assert.Equal(401, client.GetBinders(TeamId).StatusCode);
        }
    }
}
