/*
 * Runs an ApiClient against a local BinderServer and checks the status codes and data it returns
 * for signature requests, roles, permissions, tags, templates and the approve/reject workflow.
 * StandInFixture loads seed.json, adds a second team member, starts the server on port 5190 and
 * signs in with a server-issued token. xUnit builds that fixture once for the class and disposes
 * it after the last test. Server state therefore carries over between tests, so each test makes
 * its own documents, GUID-based names and study numbers instead of relying on what others left
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BinderService;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BinderJobsTests
{
    /// <summary>The stand-in on port 5190, Ann's team with a second member (Cat) and a document in the seeded binder.</summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// TeamId and BinderId must name the team and binder in seed.json: the constructor looks
        /// the team up and adds to its userIds, and uploads go to this binder.
        /// </summary>
        public const string TeamId = "6a1b2c3d4e5f60718293a4b5";
        public const string AnnId = "5f0c1a2b3c4d5e6f7a8b9c01";
        public const string CatId = "5f0c1a2b3c4d5e6f7a8b9c03";
        public const string BinderId = "7b2c3d4e5f60718293a4b5c6";

        public StandInFixture()
        {
            // seed.json is read from the test output folder, so it has to be copied there with the
            // build.
            Server = new BinderServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            // The second member is added before Start, so the team has exactly AnnId and CatId;
            // the signer and role-member assertions expect those two and no others.
            Server.Data.Add("users", new JObject { ["id"] = CatId, ["email"] = "cat@example.com", ["name"] = "Cat Cole", ["isConfirmed"] = true });
            ((JArray)Server.Data.Find("teams", TeamId)["userIds"]).Add(CatId);
            Server.Start(5190);
            // The token comes from BinderServer.IssueToken for the signed-in user and lasts one
            // hour, which covers the whole class run.
            Client = new ApiClient(new AccessTokenAuthenticationProvider(Server.BaseUrl, "ann@example.com", BinderServer.IssueToken("ann@example.com", TimeSpan.FromHours(1))));
        }

        public BinderServer Server { get; }
        public ApiClient Client { get; }

        /// <summary>A new document (version 1) uploaded to the seeded binder.</summary>
        public string NewDocument()
        {
            // Each call uploads a fresh document, so signature, tag and permission state never
            // carries over from other tests; only the id is returned.
            return Client.UploadDocument(TeamId, BinderId, null, null, "protocol.pdf", "Protocol", Encoding.UTF8.GetBytes("%PDF protocol")).Document.Id;
        }

        /// <summary>
        /// Called by xUnit once, after every test in the class has run.
        /// </summary>
        public void Dispose() => Server.Stop();
    }

    public class BinderJobsTests : IClassFixture<StandInFixture>
    {
        private const string TeamId = StandInFixture.TeamId, AnnId = StandInFixture.AnnId, CatId = StandInFixture.CatId;
        private readonly StandInFixture stand;
        private readonly ApiClient client;

        public BinderJobsTests(StandInFixture fixture)
        {
            stand = fixture;
            client = fixture.Client;
        }

        /// <summary>
        /// Every request built here uses the Stamp method; only the user and the reason vary.
        /// </summary>
        private static SignatureRequestModel Ask(string userId, SignatureReason reason)
        {
            return new SignatureRequestModel { UserId = userId, Reason = reason, Method = SignatureMethod.Stamp };
        }

        private ResponseCreateTemplate NewTemplate(string study, string formType, bool multipleSignatures, byte[] bytes = null)
        {
            // The random name keeps the name-conflict check in L13 from firing by accident, and
            // the default bytes depend on the study, so templates from different tests differ.
            return client.CreateTemplate(bytes ?? Encoding.UTF8.GetBytes("%PDF " + study), "form.pdf", "T " + Guid.NewGuid(), "a form", "ann",
                new List<string> { study }, multipleSignatures, formType, "IN");
        }

        [Fact]
        public void L9_SignaturesAreRequestedUpdatedAndListed()
        {
            var doc = stand.NewDocument();
            var signers = client.GetPotentialDocumentSigners(TeamId, doc, 1);
            // Signers come back in no set order, so they are sorted before being compared with
            // both team members.
            Assert.Equal(new[] { AnnId, CatId }, signers.PotentialSigners.Select(s => s.User.Id).OrderBy(x => x));

            var asked = client.RequestDocumentSignatures(TeamId, doc, 1, "please", new List<SignatureRequestModel> { Ask(CatId, SignatureReason.Approval), Ask(AnnId, SignatureReason.Authorship) });
            Assert.Equal(200, asked.StatusCode);
            // Sequences follow the order the requests were sent: the CatId request gets 1 and the
            // AnnId request gets 2.
            Assert.Equal(new[] { 1, 2 }, asked.NewRequests.Select(r => r.Sequence));

            // The returned request becomes the update model and only its reason changes, so the
            // update also shows that the other fields round-trip.
            var change = asked.NewRequests[0].ToUpdateSignatureRequestModel();
            change.Reason = SignatureReason.Review;
            var updated = client.UpdateDocumentSignatureRequests(TeamId, doc, 1, "again", new List<UpdateSignatureRequestModel> { change });
            Assert.Equal(SignatureReason.Review, updated.UpdatedRequests.Single().Reason);

            var listed = client.GetDocumentSignatures(TeamId, doc, 1).SignatureRequests;
            // The listing keeps the request order, and the first entry carries the updated reason.
            // Version 2 was never uploaded, so asking for its signatures gives 404.
            Assert.Equal(new[] { CatId, AnnId }, listed.Select(r => r.UserId));
            Assert.Equal(SignatureReason.Review, listed[0].Reason);
            Assert.Equal(404, client.GetDocumentSignatures(TeamId, doc, 2).StatusCode);
        }

        [Fact]
        public void L9_CancelledRequestIsNoLongerPending()
        {
            var doc = stand.NewDocument();
            var asked = client.RequestDocumentSignatures(TeamId, doc, 1, null, new List<SignatureRequestModel> { Ask(CatId, SignatureReason.Review), Ask(AnnId, SignatureReason.Review) });
            var cancelId = asked.NewRequests[0].Id;

            // Only the first of the two requests is cancelled, so the count is 1.
            Assert.Equal(1, client.CancelDocumentSignatureRequests(TeamId, doc, 1, "not needed", new List<string> { cancelId }).CancelledRequestCount);

            // A cancelled request drops out of the listing, which leaves only the second request's
            // id.
            Assert.Equal(new[] { asked.NewRequests[1].Id }, client.GetDocumentSignatures(TeamId, doc, 1).SignatureRequests.Select(r => r.Id));
            // Cancelling or updating a request that was already cancelled gives 404 in both cases,
            // as if it no longer existed.
            Assert.Equal(404, client.CancelDocumentSignatureRequests(TeamId, doc, 1, null, new List<string> { cancelId }).StatusCode);
            Assert.Equal(404, client.UpdateDocumentSignatureRequests(TeamId, doc, 1, null, new List<UpdateSignatureRequestModel> { asked.NewRequests[0].ToUpdateSignatureRequestModel() }).StatusCode);
        }

        [Fact]
        public void L10_RolesAreManagedAndAssigned()
        {
            // The GUID suffix makes the name unique on the shared server, so filtering by it finds
            // only this role.
            var name = "Monitor " + Guid.NewGuid().ToString("N");
            var role = client.CreateRole(TeamId, name).Role;
            Assert.Equal(role.Id, client.GetRoles(TeamId, 5, 1, name).Roles.Items.Single().Id);
            Assert.Equal("Lead " + name, client.RenameRole(TeamId, role.Id, "Lead " + name).Role.Name);

            Assert.Equal(CatId, client.AssignUsersToRole(TeamId, role.Id, new List<string> { CatId }).Added.Single().UserId);
            Assert.True(client.IsUserInRole(TeamId, role.Id, CatId).Exists);
            var users = client.GetUsersForRole(TeamId, role.Id).Users;
            Assert.Equal(new[] { CatId }, users.CurrentMembers.Select(u => u.Id));
            // The team has two members; with CatId assigned, only AnnId is left as a potential
            // member.
            Assert.Equal(new[] { AnnId }, users.PotentialMembers.Select(u => u.Id));

            Assert.Equal(200, client.RemoveUsersFromRole(TeamId, role.Id, new List<string> { CatId }).StatusCode);
            Assert.False(client.IsUserInRole(TeamId, role.Id, CatId).Exists);
            // The date is a day ahead, and the next assertion shows that an assignment dated in
            // the future is not yet reported as membership.
            client.AssignUsersToRole(TeamId, role.Id, new List<string> { AnnId }, DateTime.UtcNow.AddDays(1));
            Assert.False(client.IsUserInRole(TeamId, role.Id, AnnId).Exists);

            // One call adds and removes users. Here Added and Removed come back as plain ids, not
            // the entries with a UserId that AssignUsersToRole returns.
            var both = client.AssignRemoveUserToFromRoles(TeamId, role.Id, new List<string> { CatId }, new List<string> { AnnId });
            Assert.Equal(new[] { CatId }, both.Added);
            Assert.Equal(new[] { AnnId }, both.Removed);
            Assert.True(client.IsUserInRole(TeamId, role.Id, CatId).Exists);

            Assert.Equal(200, client.DeleteRole(TeamId, role.Id, "done").StatusCode);
            // After the delete, the name filter finds nothing and renaming the role gives 404.
            Assert.Equal(0, client.GetRoles(TeamId, 5, 1, name).RecordCount);
            Assert.Equal(404, client.RenameRole(TeamId, role.Id, "x").StatusCode);
        }

        [Fact]
        public void L11_AssignedPermissionsAreReadBack()
        {
            var role = client.CreateRole(TeamId, "Perm " + Guid.NewGuid().ToString("N")).Role;
            var doc = stand.NewDocument();
            // reads[i] and writes[i] are paired by index: team, binder and document permissions
            // for the role, then a user's permissions on the document. Both arrays must keep the
            // same length and order.
            var reads = new Func<ResponseGetPermissions>[]
            {
                () => client.GetRolePermissionsForTeam(TeamId, role.Id),
                () => client.GetRolePermissionsForBinder(TeamId, StandInFixture.BinderId, role.Id),
                () => client.GetRolePermissionsForDocument(TeamId, doc, role.Id),
                () => client.GetSubjectPermissionsForObject(TeamId, CatId, "user", doc, "document")
            };
            var writes = new Func<ObjectPermission, ResponseAssignPermissions>[]
            {
                p => client.AssignRolePermissionsToTeam(TeamId, p),
                p => client.AssignRolePermissionsToBinder(TeamId, StandInFixture.BinderId, p),
                p => client.AssignRolePermissionsToDocument(TeamId, doc, p),
                p => client.AssignSubjectPermissionsToObject(TeamId, CatId, "user", doc, "document", p)
            };
            for (int i = 0; i < reads.Length; i++)
            {
                // Only the first top-level permission is granted; the expected result below is
                // that leaf and all of its descendants, and nothing else.
                var permission = reads[i]().ToObjectPermission();
                var first = permission.Tree.Permissions[0].ClientId;
                permission.SetAllPermissions(new[] { first });
                Assert.Equal(200, writes[i](permission).StatusCode);

                // The tree is read again and only the granted ids are kept, in depth-first order.
                var granted = Flatten(reads[i]().Tree.Permissions).Where(l => l.Has).Select(l => l.ClientId);
                // The comparison depends on order, so the server must return leaves in the same
                // order they were written.
                Assert.Equal(Flatten(permission.Tree.Permissions.Take(1)).Select(l => l.ClientId), granted);
            }
            // A document id given as a folder id finds no folder, so the read gives 404.
            Assert.Equal(404, client.GetRolePermissionsForFolder(TeamId, doc, role.Id).StatusCode);

            // A leaf read from "permissions": null is written without children.
            var subject = reads[3]().ToObjectPermission();
            subject.Tree.Permissions.Last().Permissions = null;
            Assert.Equal(200, writes[3](subject).StatusCode);
        }

        private static IEnumerable<PrivilegeLeaf> Flatten(IEnumerable<PrivilegeLeaf> leaves)
        {
            // Depth-first: each leaf comes before its children. A null Permissions list at any
            // level makes SelectMany throw, so this is only used on trees read from the server,
            // where leaves carry empty lists.
            return leaves.SelectMany(l => new[] { l }.Concat(Flatten(l.Permissions)));
        }

        [Fact]
        public void PermissionTreeIsReadFromAndWrittenToJson()
        {
            // Permissions appear both as an object keyed by id (the tree and leaf a) and as an
            // empty array (leaf c), so the deserializer must accept both forms.
            const string json = "{\"subject\":{\"id\":\"r1\",\"type\":\"role\"},\"tree\":{\"id\":\"t\",\"type\":\"team\",\"permissions\":{" +
                                "\"a\":{\"name\":\"A\",\"has\":false,\"clientId\":\"a\",\"permissions\":{\"b\":{\"name\":\"B\",\"has\":true,\"clientId\":\"b\",\"parents\":[\"a\"]}}}," +
                                "\"c\":{\"name\":\"C\",\"has\":true,\"clientId\":\"c\",\"permissions\":[]}}}}";
            var tree = JsonConvert.DeserializeObject<ResponseGetPermissions>(json).Tree;
            // Leaves of an object-shaped permissions map come out as a list in key order.
            Assert.Equal(new[] { "a", "c" }, tree.Permissions.Select(l => l.ClientId));
            Assert.Equal(new[] { "a" }, tree.Permissions[0].Permissions.Single().Parents);
            Assert.Empty(tree.Permissions[1].Permissions);

            // Reset clears every level; a granted parent carries its children; what is written is read back.
            var role = client.CreateRole(TeamId, "Tree " + Guid.NewGuid().ToString("N")).Role;
            var permission = client.GetRolePermissionsForTeam(TeamId, role.Id).ToObjectPermission();
            // Granting every leaf first lets the later read prove that ResetAllPermissions cleared
            // them.
            permission.SetAllPermissions(Flatten(permission.Tree.Permissions).Select(l => l.ClientId));
            permission.ResetAllPermissions();
            // The id is given in upper case; the expected read below shows it still matched
            // manageTeam.
            permission.SetAllPermissions(new[] { "MANAGETEAM" });
            client.AssignRolePermissionsToTeam(TeamId, permission);

            var read = client.GetRolePermissionsForTeam(TeamId, role.Id).Tree.Permissions;
            // ToString gives the client id followed by Y or N. manageTeam and its three children
            // are granted, while viewTeamProfile stays N after the reset.
            Assert.Equal(new[] { "manageTeam Y", "manageRoles Y", "manageTags Y", "manageTemplates Y", "viewTeamProfile N" }, Flatten(read).Select(l => l.ToString()));
            // The first child lists its parent's client id in Parents.
            Assert.Equal(new[] { "manageTeam" }, read[0].Permissions[0].Parents);
        }

        [Fact]
        public void L12_TagsAreCreatedAndAssigned()
        {
            var name = "Urgent " + Guid.NewGuid().ToString("N");
            var tag = client.CreateTag(TeamId, name, "needs a look").Tag;
            Assert.Contains(client.GetTags(TeamId).Tags, t => t.Id == tag.Id && t.Description == "needs a look");
            // Creating a second tag with the same name gives 406.
            Assert.Equal(406, client.CreateTag(TeamId, name, null).StatusCode);

            var doc = stand.NewDocument();
            // The first assignment updates the document; repeating it updates nothing, so a tag is
            // never added twice. A document id used as a tag id gives 404.
            Assert.Equal(1, client.AssignTagsToDocument(TeamId, doc, new List<string> { tag.Id }).Result.UpdatedCount);
            Assert.Equal(0, client.AssignTagsToDocument(TeamId, doc, new List<string> { tag.Id }).Result.UpdatedCount);
            Assert.Equal(404, client.AssignTagsToDocument(TeamId, doc, new List<string> { doc }).StatusCode);
        }

        [Fact]
        public void L13_TemplatesAreCreatedDownloadedUpdatedAndDeleted()
        {
            // The bytes include a zero and a 255, so the download checks that the content survives
            // as binary rather than as text.
            var bytes = new byte[] { 37, 80, 68, 70, 0, 255, 10 };
            // The non-ASCII file name checks that the name survives the download as well as the
            // bytes.
            var created = client.CreateTemplate(bytes, "Consent form é.pdf", "Consent " + Guid.NewGuid(), "consent", "ann", null,
                new List<SimpleKeyValue> { new SimpleKeyValue { Key = "formType", Value = "SF" } });
            Assert.Equal(201, created.StatusCode);
            var id = created.Template.Id;

            var file = client.DownloadTemplate(id);
            Assert.Equal(bytes, file.Buffer);
            Assert.Equal("Consent form é.pdf", file.FileName);

            var newBytes = Encoding.UTF8.GetBytes("%PDF second");
            Assert.Equal(200, client.UpdateTemplate(id, "bob", "v2.pdf", newBytes, newDescription: "v2", tagFormType: "EF", attributeMultipleSignatures: true).StatusCode);
            // The second update only adds an attribute, under a different user.
            Assert.Equal(200, client.UpdateTemplate(id, "cat", newAttributes: new List<SimpleKeyValue> { new SimpleKeyValue { Key = "site", Value = "A" } }).StatusCode);
            var template = client.GetTemplate(id).Template;
            // The description and file name from the first update remain, while UpdatedBy shows
            // the last user who updated.
            Assert.Equal(new[] { "v2", "v2.pdf", "cat" }, new[] { template.Description, template.FileName, template.TemplateUpdatedBy });
            // The formType tag is replaced by EF, but the attributes are merged:
            // multipleSignatures from the first update stays alongside site from the second.
            Assert.Equal("formType=EF", string.Join(";", template.Tags.Select(t => t.Key + "=" + t.Value)));
            Assert.Equal("multipleSignatures=True;site=A", string.Join(";", template.Attributes.Select(t => t.Key + "=" + t.Value)));
            // The download now gives the bytes uploaded by the first update.
            Assert.Equal(newBytes, client.DownloadTemplate(id).Buffer);

            // The new template is made inline; renaming this template to its name gives 409.
            Assert.Equal(409, client.UpdateTemplate(id, "ann", newTemplateName: NewTemplate("x", "SF", false).Template.Name, tagFormType: null).StatusCode);
            Assert.Equal(200, client.DeleteTemplate(id).StatusCode);
            Assert.Equal(404, client.GetTemplate(id).StatusCode);
        }

        [Fact]
        public void TemplateFacetsReachTheFilterInOrder()
        {
            // The unique study number keeps these three templates apart from those made by other
            // tests.
            var study = Guid.NewGuid().ToString("N");
            var sfMany = NewTemplate(study, "SF", true).Template.Id;
            NewTemplate(study, "SF", false);
            var efMany = NewTemplate(study, "EF", true).Template.Id;

            var facets = new FacetBuilder();
            facets.AddFacet("studyNumbers", study);
            facets.AddTagsFacet("formType", "SF");
            facets.AddAttributesFacet("multipleSignatures", "True");
            // The study, the SF tag and the True attribute together match only sfMany: the second
            // SF template has multipleSignatures false, and efMany has the EF tag.
            Assert.Equal(new[] { sfMany }, client.GetTemplates(facets.Facets).Templates.Select(t => t.Id));

            // A raw dictionary works too: the "tags." prefix selects by tag, and the blank name
            // does not filter out the match.
            var byName = new Dictionary<string, string> { ["studyNumbers"] = study, ["name"] = " ", ["tags.formType"] = "EF" };
            Assert.Equal(new[] { efMany }, client.GetTemplates(byName).Templates.Select(t => t.Id));
        }

        [Fact]
        public void L14_ApproveRejectIsPreviewedExecutedAndCancelled()
        {
            var pdf = Encoding.UTF8.GetBytes("%PDF approve");
            // The template's bytes are the pdf bytes, so the preview below can be compared byte
            // for byte.
            var template = NewTemplate(Guid.NewGuid().ToString("N"), "LAAR", false, pdf).Template;
            // A unique external id keeps the cancel calls from hitting workflows started by
            // earlier runs on the shared server.
            var externalId = "ext-" + Guid.NewGuid().ToString("N");
            var documents = new List<ApproveRejectDocumentAttributes>
            {
                new ApproveRejectDocumentAttributes
                {
                    TemplateId = template.Id, Title = "Site approval", ExternalId = externalId, Location = "Site A/Study 001",
                    Signers = { new Signature("cat@example.com") }, Fields = { new Field { Name = "site", Value = "A" } }
                }
            };

            var preview = client.PreviewActionGroupApproveReject(documents, null);
            Assert.Equal(pdf, preview.Buffer);
            // The preview returns the template's bytes unchanged, named after the document title
            // plus ".pdf".
            Assert.Equal("Site approval.pdf", preview.FileName);

            Assert.Equal(202, client.ExecuteActionGroupApproveReject(documents, "ann@example.com").StatusCode);
            // The signer who did not start the workflow gets 403. The starter can cancel once
            // (200), and a second cancel gives 409.
            Assert.Equal(403, client.CancelWorkflowApproveReject(externalId, "cat@example.com").StatusCode);
            Assert.Equal(200, client.CancelWorkflowApproveReject(externalId, "ann@example.com").StatusCode);
            Assert.Equal(409, client.CancelWorkflowApproveReject(externalId, "ann@example.com").StatusCode);

            // A document id given as the template id finds no template, so executing gives 404.
            documents[0].TemplateId = stand.NewDocument();
            Assert.Equal(404, client.ExecuteActionGroupApproveReject(documents, null).StatusCode);
        }
    }
}
