using BinderService;
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Enums;
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Ninject;
using eBinderPrinterV3.Utilities;
using eBinderPrinterV3.Views;
using Landevio.eBinder.Models;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ConsoleTests
{
    /// <summary>
    /// The binder-service stand-in on port 5390 (the region of App.config), and the program's
    /// kernel signed in through its Auth0Adapter; the Jobs folder is a fresh temporary folder.
    /// </summary>
    public sealed class ConsoleFixture : IDisposable
    {
        public BinderServer Server { get; }
        internal AppManager AppManager { get; }
        public Auth0Adapter AuthAdapter { get; }
        public string JobsPath { get; }
        /// <summary>
        /// Counter behind the job-id field of each planted file name, so every Print call gets a
        /// distinct id and file even when titles repeat.
        /// </summary>
        private int jobId;

        public ConsoleFixture()
        {
            // A GUID in the folder name keeps runs from sharing or deleting each other's job
            // files.
            JobsPath = Path.Combine(Path.GetTempPath(), "ConsoleTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(JobsPath);
            // AppManager reads the Jobs folder once, when first used.
            Config.Instance.LocalPath = JobsPath;
            // The forms' awaits continue without a message loop.
            WindowsFormsSynchronizationContext.AutoInstall = false;

            // The server is started before the kernel is built and signed in, so the sign-in has a
            // service to answer it.
            Server = new BinderServer();
            Server.Start(5390);
            var kernel = new StandardKernel(new ApplicationModule());
            AuthAdapter = (Auth0Adapter)kernel.Get<IAuthAdapter>();
            // Blocks on the asynchronous sign-in; if it returns false the fixture fails and no
            // test in the collection runs.
            Assert.True(AuthAdapter.Login().GetAwaiter().GetResult());
            AppManager = kernel.Get<AppManager>();
        }

        /// <summary>
        /// "Prints" a job as the monitor leaves it: an encrypted .eBinder file in the Jobs folder,
        /// then the DocumentPrinted event; returns the queued job.
        /// </summary>
        internal PrintJobAttributes Print(string title, string content = "printed text")
        {
            // The name is fields joined by "$$", with the job id and the title as the last two.
            // For example, the third Print("X.pdf") writes "...$$3$$X.pdf.eBinder".
            string path = Path.Combine(JobsPath, string.Format("Printer$$Server$$ann$$2024-05-01$$10-00$${0}$${1}.eBinder", ++jobId, title));
            using (var fs = File.Create(path))
            {
                // Writes the content encrypted with machine-scope data protection and no extra
                // entropy, as the monitor leaves jobs, so AppManager can read it back.
                HelperUtil.EncryptDataToStream(Encoding.UTF8.GetBytes(content), null, DataProtectionScope.LocalMachine, fs);
            }
            PrintJobAttributes job = null;
            // Takes from the pending queue the one job whose FilePath is this file; Single throws
            // if the queue holds none or several.
            EventHandler<AppManager.StateChangedEventArgs> printed = (s, e) =>
            {
                if (e.ChangeType == AppManager.ChangeTypeEnum.DocumentPrinted)
                    job = e.PendingQueue.Single(x => x.FilePath == path);
            };
            // The handler is attached only around the direct call, so Print returns null unless
            // DocumentPrinted is raised before that call returns.
            AppManager.StateChanged += printed;
            // Calls the monitor's handler directly with a successful result instead of waiting for
            // a real print.
            AppManager.PrintJobMonitor_DocumentPrinted(null, new DocumentPrintedEventArgs { FileName = path, Success = true });
            AppManager.StateChanged -= printed;
            return job;
        }

        public void Dispose()
        {
            Server.Stop();
            // Recursive delete removes job files that tests leave behind, such as the extra file
            // of RenameValidation_AnswersEachCase.
            Directory.Delete(JobsPath, true);
        }
    }

    /// <summary>
    /// xUnit gives all classes in this collection one ConsoleFixture and runs them one after
    /// another, so the shared AppManager and counter are never used concurrently.
    /// </summary>
    [CollectionDefinition("console")]
    public class ConsoleCollection : ICollectionFixture<ConsoleFixture> { }

    [Collection("console")]
    public class ConsoleTests
    {
        private readonly ConsoleFixture f;

        public ConsoleTests(ConsoleFixture fixture)
        {
            f = fixture;
        }

        private static T Find<T>(Control form, string name) where T : Control
        {
            // Searches nested controls too. The cast and Single fail the test if the control is
            // missing, duplicated or of another type.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Chooses the seeded team and binder in the console, browses into the binder and returns
        /// the binder node.
        /// </summary>
        private static async Task<TreeNode> ChooseBinder(frmMain form)
        {
            // Teams must be loaded and one selected before the tree holds that team's binders, so
            // these awaits run in order.
            await form.LoadTeams();
            var team = Find<ComboBox>(form, "cboTeams").Items.Cast<TeamModel>().Single(x => x.Name == "Site A");
            await form.SelectTeam(team);
            var binderNode = Find<TreeView>(form, "tvContainers").Nodes.Cast<TreeNode>().Single(x => x.Text == "Study 001");
            // Fills the binder node's children, which the folder tests then search for their
            // seeded folder.
            await form.LoadFolders(binderNode);
            return binderNode;
        }

        private JObject AddFolder(string name)
        {
            // Locks on the same data object that UploadedDocument locks, so the insert and the
            // lookups do not interleave.
            lock (f.Server.Data)
            {
                // A root folder (null parent) under the seeded team and binder ids. It must exist
                // before ChooseBinder loads the tree, or the form will not list it.
                return f.Server.Data.Add("folders", new JObject
                {
                    ["teamId"] = "6a1b2c3d4e5f60718293a4b5",
                    ["binderId"] = "7b2c3d4e5f60718293a4b5c6",
                    ["parentId"] = null,
                    ["name"] = name,
                    ["createdAt"] = DateTime.UtcNow,
                    ["updatedAt"] = DateTime.UtcNow
                });
            }
        }

        private JObject UploadedDocument(string name)
        {
            lock (f.Server.Data)
            {
                // Matches on the uploaded raw file name; each test uses a distinct title, since a
                // second upload with the same name would make Single throw.
                return f.Server.Data["documents"].Single(x => (string)x["rawFilename"] == name);
            }
        }

        private static void Check(frmMain form, PrintJobAttributes job)
        {
            // Tag is compared by reference, so the row must hold the very job object Print
            // returned; ticking it is what UploadCheckedPrintJobs acts on.
            Find<ListView>(form, "lvQueue").Items.Cast<ListViewItem>().Single(x => x.Tag == job).Checked = true;
        }

        [Fact]
        public async Task P4_ChooseTeamBinderAndFolderAsDestination()
        {
            AddFolder("Inbox P4");
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                var binderNode = await ChooseBinder(form);
                var folderNode = binderNode.Nodes.Cast<TreeNode>().Single(x => x.Text == "Inbox P4");
                // The label joins the binder and folder names with " / ", as asserted below.
                form.SelectDestination((ContainerModel)folderNode.Tag, folderNode.FullPath);

                Assert.Equal("Destination: Study 001 / Inbox P4", Find<Label>(form, "lblDestination").Text);
            }
        }

        [Fact]
        public async Task P5_UploadCheckedJobToBinder()
        {
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                var binderNode = await ChooseBinder(form);
                form.SelectDestination((ContainerModel)binderNode.Tag, binderNode.FullPath);
                var job = f.Print("P5 Report.pdf");
                Check(form, job);

                // Uploads only ticked rows, then reports the count in lblMessage.
                await form.UploadCheckedPrintJobs();

                var document = UploadedDocument("P5 Report.pdf");
                Assert.Equal("7b2c3d4e5f60718293a4b5c6", (string)document["binderId"]);
                // The job is given the id the server assigned to the new document.
                Assert.Equal(job.DocumentId, (string)document["id"]);
                // A successful upload deletes the local encrypted job file.
                Assert.False(File.Exists(job.FilePath));
                Assert.Equal("1 document have been successfully uploaded.", Find<Label>(form, "lblMessage").Text);
            }
        }

        [Fact]
        public void P6_RenameJob()
        {
            var job = f.Print("P6 Draft.pdf");
            string folder = Path.GetDirectoryName(job.FilePath);
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                // Only the title field of the file name changes; the printer, date and job-id
                // fields stay, as the expected path below rebuilds them.
                form.RenamePrintJob(job, "P6 Final.pdf");

                Assert.True(File.Exists(Path.Combine(folder, "Printer$$Server$$ann$$2024-05-01$$10-00$$" + job.JobId + "$$P6 Final.pdf.eBinder")));
                Assert.Equal("P6 Final.pdf", job.JobTitle);
                Assert.Equal("The document was renamed to P6 Final.pdf.", Find<Label>(form, "lblMessage").Text);
            }
        }

        [Fact]
        public void P7_MarkAsPHIAndRemoveJob()
        {
            var job = f.Print("P7 Labs.pdf");
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                form.RunAction(job, PrintQueueAction.MarkAsPHI);
                Assert.True(job.HasPHI);

                // Remove deletes the job's file from the Jobs folder.
                form.RunAction(job, PrintQueueAction.Remove);
                Assert.False(File.Exists(job.FilePath));
            }
        }

        [Fact]
        public void RenameValidation_AnswersEachCase()
        {
            var job = f.Print("Rules A.pdf");
            // Another title of the same print job is already in the folder.
            File.WriteAllText(job.FilePath.Replace("Rules A.pdf", "Rules B.pdf"), "");

            Assert.Equal(RenamePrintJobValidation.ErrorNewNameNotSet, f.AppManager.ValidatePrintJobName(job, ""));
            // A bare extension counts as no name at all.
            Assert.Equal(RenamePrintJobValidation.ErrorNewNameNotSet, f.AppManager.ValidatePrintJobName(job, ".pdf"));
            Assert.Equal(RenamePrintJobValidation.ErrorInvalidCharacter, f.AppManager.ValidatePrintJobName(job, "a/b.pdf"));
            // The name alone is 264 characters, so the full path passes the length limit the
            // validator checks.
            Assert.Equal(RenamePrintJobValidation.ErrorPathTooLong, f.AppManager.ValidatePrintJobName(job, new string('x', 260) + ".pdf"));
            Assert.Equal(RenamePrintJobValidation.OK, f.AppManager.ValidatePrintJobName(job, "Rules C.pdf"));
            // Keeping the current title is accepted and does not count as a clash with the job's
            // own file.
            Assert.Equal(RenamePrintJobValidation.OK, f.AppManager.ValidatePrintJobName(job, job.JobTitle));
            Assert.Equal(RenamePrintJobValidation.ErrorDocWithSameNameExists, f.AppManager.ValidatePrintJobName(job, "Rules B.pdf"));
        }

        [Fact]
        public async Task Upload_JobMarkedPHI_SetsThePIIFlagOfTheDocument()
        {
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                var binderNode = await ChooseBinder(form);
                form.SelectDestination((ContainerModel)binderNode.Tag, binderNode.FullPath);
                var job = f.Print("PHI Chart.pdf");
                // Set on the job object directly, the same effect as the MarkAsPHI action in P7.
                job.HasPHI = true;
                Check(form, job);

                await form.UploadCheckedPrintJobs();

                Assert.True((bool)UploadedDocument("PHI Chart.pdf")["hasPii"]);
            }
        }

        [Fact]
        public async Task Upload_ToFolder_SendsTheFoldersBinderId()
        {
            var folder = AddFolder("Inbox Rules");
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                var binderNode = await ChooseBinder(form);
                var folderNode = binderNode.Nodes.Cast<TreeNode>().Single(x => x.Text == "Inbox Rules");
                var job = f.Print("Folder Memo.pdf");

                // Calls AppManager directly, bypassing the tick and destination steps, with the
                // folder's container as target.
                var response = f.AppManager.UploadPrintJob(job, (ContainerModel)folderNode.Tag);

                Assert.Equal(UploadPendingJobResultEnum.OK, response.JobResult);
                var document = UploadedDocument("Folder Memo.pdf");
                // A folder target still sends the binder that holds the folder, together with the
                // folder's own id.
                Assert.Equal("7b2c3d4e5f60718293a4b5c6", (string)document["binderId"]);
                Assert.Equal((string)folder["id"], (string)document["folderId"]);
            }
        }

        [Fact]
        public async Task Upload_JobWhoseFileVanished_IsReportedAsFailed()
        {
            using (var form = new frmMain(f.AppManager, f.AuthAdapter))
            {
                var binderNode = await ChooseBinder(form);
                form.SelectDestination((ContainerModel)binderNode.Tag, binderNode.FullPath);
                var job = f.Print("Vanished.pdf");
                Check(form, job);
                // The file disappears after the row is ticked, so the upload fails when it reads
                // the job.
                File.Delete(job.FilePath);

                await form.UploadCheckedPrintJobs();

                Assert.Equal("1 document failed to upload. Please try again.", Find<Label>(form, "lblMessage").Text);
            }
        }
    }
}
