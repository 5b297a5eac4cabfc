/*
 * Mirrors AppManager's print queue in a checkable list and lets the user pick a team, then a
 * binder or folder from a tree that loads lazily, and upload the checked jobs there. The
 * constructor subscribes to AppManager's StateChanged and ApiError events and FormClosed
 * unsubscribes; both handlers move onto the UI thread before they redraw the queue or the status
 * line. The chosen destination is held both by AppManager (SetCurrentContainer) and in
 * _destination, which together with the checked items decides whether Upload is enabled. Each
 * awaited server call sits between SetBusy(true) and SetBusy(false), which show and animate the
 * spinner.
 */
using eBinderPrinterV3.Controllers;
using eBinderPrinterV3.Enums;
using eBinderPrinterV3.Models;
using eBinderPrinterV3.Utilities;
using Landevio.eBinder.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace eBinderPrinterV3.Views
{
    /// <summary>
    /// The console: shows who is signed in and the print queue, and lets the user choose an upload
    /// destination and act on the queued jobs. Every action is handed to AppManager.
    /// </summary>
    public partial class frmMain : Form
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly AppManager _appManager;
        private readonly Auth0Adapter _authAdapter;

        /// <summary>
        /// The binder or folder chosen as the upload destination; null until one is chosen.
        /// </summary>
        private ContainerModel _destination;
        /// <summary>
        /// The queue last shown; ShowPrintQueue replaces it with a copy and AfterLabelEdit redraws
        /// from it.
        /// </summary>
        private List<PrintJobAttributes> _printQueue = new List<PrintJobAttributes>();
        /// <summary>
        /// The unrotated source frame; every tick rotates from it, so the tick never disposes it.
        /// </summary>
        private readonly Bitmap _spinnerImage = Properties.Resources.spinner;
        /// <summary>
        /// Degrees, advanced 30 per tick and kept in 0..330.
        /// </summary>
        private int _spinnerAngle;

        /// <summary>
        /// Until set, closing the console only hides it. MenuManager sets it on sign-out.
        /// </summary>
        public bool ShouldCloseForm { get; set; }

        /// <summary>
        /// Teams are not loaded here but in Load. ShowDestination(null) shows the prompt and
        /// disables Upload; LoadActions(null) leaves only the prompt and disables the actions box.
        /// </summary>
        public frmMain(AppManager appManager, Auth0Adapter authAdapter)
        {
            InitializeComponent();
            _appManager = appManager;
            _authAdapter = authAdapter;
            // Since a user's close only hides the form, these stay subscribed and the queue keeps
            // updating while the console is hidden.
            _appManager.StateChanged += AppManager_StateChanged;
            _appManager.ApiError += AppManager_ApiError;

            lblUser.Text = string.Format("Signed in as {0}", _authAdapter.GetCurrentUser());
            ShowDestination(null);
            LoadActions(null);
        }

        #region "Form events"

        private async void frmMain_Load(object sender, EventArgs e)
        {
            // Runs once when the form is first loaded; as an async void handler, its errors are
            // not returned to any caller.
            await LoadTeams();
        }

        private void frmMain_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // The refreshed queue comes back through StateChanged, not as a return value.
                _appManager.RefreshPrintQueue();
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The user's close only hides the console; it really closes once marked, or when the
            // application or Windows ends.
            if (!ShouldCloseForm && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopped so no tick runs against controls of a closed form.
            tmrSpinner.Stop();
            _appManager.StateChanged -= AppManager_StateChanged;
            _appManager.ApiError -= AppManager_ApiError;
        }

        #endregion "Form events"

        #region "AppManager events"

        private void AppManager_StateChanged(object sender, AppManager.StateChangedEventArgs e)
        {
            // A call queued by BeginInvoke can still arrive after close, and BeginInvoke on a
            // disposed form throws.
            if (IsDisposed)
                return;
            // The file watcher raises this off the UI thread.
            if (InvokeRequired)
            {
                // Re-enters this handler on the UI thread with the same arguments; BeginInvoke
                // does not wait, so the raising thread is not held up.
                BeginInvoke(new Action(() => AppManager_StateChanged(sender, e)));
                return;
            }

            // Only these two change types carry a queue to draw; any change type may still carry a
            // message.
            if (e.ChangeType == AppManager.ChangeTypeEnum.PrintQueueUpdated || e.ChangeType == AppManager.ChangeTypeEnum.DocumentPrinted)
            {
                ShowPrintQueue(e.PendingQueue);
            }

            if (!string.IsNullOrEmpty(e.Message))
            {
                ShowMessage(e.Message);
            }
        }

        private void AppManager_ApiError(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => AppManager_ApiError(sender, e)));
                return;
            }
            // If the arguments are not ApiErrorEventArgs the text is null, so the label shows
            // empty text in the error colour.
            ShowMessage((e as AppManager.ApiErrorEventArgs)?.ErrorMessage, true);
        }

        #endregion "AppManager events"

        #region "Destination"

        internal async Task LoadTeams()
        {
            SetBusy(true);
            var teams = await _appManager.GetAvailableTeams();
            SetBusy(false);
            // null: AppManager has already raised ApiError, or the session is over.
            if (teams == null)
                return;

            cboTeams.Items.Clear();
            // Replaces any earlier list; choosing an item runs SelectTeam.
            cboTeams.Items.AddRange(teams.ToArray());
        }

        private async void cboTeams_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The pattern also skips a null selection.
            if (cboTeams.SelectedItem is TeamModel team)
            {
                await SelectTeam(team);
            }
        }

        /// <summary>
        /// Makes the team current and lists its binders; the previous destination is dropped.
        /// </summary>
        internal async Task SelectTeam(TeamModel team)
        {
            // Set first because GetAllBinders takes no team and lists the current one.
            _appManager.SetCurrentTeam(team.Id, team.Name);
            ShowDestination(null);
            // Cleared before the await so the previous team's binders cannot be picked while
            // loading.
            tvContainers.Nodes.Clear();

            SetBusy(true);
            var binders = await _appManager.GetAllBinders();
            SetBusy(false);
            if (binders == null)
                return;

            tvContainers.Nodes.AddRange(binders.Select(CreateContainerNode).ToArray());
        }

        /// <summary>
        /// Each binder or folder node gets an empty child so it can be expanded; its folders are
        /// read when it is.
        /// </summary>
        private static TreeNode CreateContainerNode(ContainerModel container)
        {
            var node = new TreeNode(container.Name) { Tag = container };
            // The placeholder's Tag is null, which is how BeforeExpand tells an unloaded node from
            // a loaded one.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private async void tvContainers_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Loads only while the placeholder is the sole child; after a load the node has real
            // folders or none, so it is not read twice.
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                await LoadFolders(e.Node);
            }
        }

        /// <summary>
        /// Lists the folders inside a binder (its root) or inside a folder of it.
        /// </summary>
        internal async Task LoadFolders(TreeNode node)
        {
            // The root node's Tag is the binder. For example, expanding Binder A > Letters > Sent
            // gives binderId from Binder A and folderId from Sent.
            var binderNode = node;
            while (binderNode.Parent != null)
                binderNode = binderNode.Parent;
            var binderId = ((ContainerModel)binderNode.Tag).Id;
            // A root node asks with a null folder id, meaning the binder's top level.
            var folderId = node.Parent == null ? null : ((ContainerModel)node.Tag).Id;

            SetBusy(true);
            var items = await _appManager.GetFolders(binderId, folderId);
            SetBusy(false);
            // The placeholder goes even when the call fails, so a failed node is left with no
            // children and BeforeExpand will not load it again.
            node.Nodes.Clear();
            if (items == null)
                return;

            // Other item types are dropped; each folder gets its own placeholder.
            node.Nodes.AddRange(items.Where(x => x.Type == "folder").Select(CreateContainerNode).ToArray());
            // Expand raises BeforeExpand again, but the placeholder is gone so nothing reloads.
            node.Expand();
        }

        private void tvContainers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Placeholder nodes have no Tag, so selecting one changes nothing.
            if (e.Node?.Tag is ContainerModel container)
            {
                // FullPath joins the node texts with the tree's separator, for example "Binder
                // A\Letters".
                SelectDestination(container, e.Node.FullPath);
            }
        }

        internal void SelectDestination(ContainerModel container, string path)
        {
            _appManager.SetCurrentContainer(container);
            ShowDestination(container, path);
        }

        private void ShowDestination(ContainerModel container, string path = null)
        {
            _destination = container;
            // With no path the name alone is shown.
            lblDestination.Text = container == null
                ? "Destination: choose a binder or folder"
                : string.Format("Destination: {0}", path ?? container.Name);
            UpdateUploadButton();
        }

        #endregion "Destination"

        #region "Print queue"

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // The new queue arrives through StateChanged.
            _appManager.RefreshPrintQueue();
        }

        /// <summary>
        /// Shows the jobs with their PHI flag; jobs checked before stay checked.
        /// </summary>
        private void ShowPrintQueue(List<PrintJobAttributes> printQueue)
        {
            // Checks are carried over by FilePath, so a redrawn job with the same path stays
            // checked even when it is a new object.
            var checkedPaths = CheckedPrintJobs().Select(x => x.FilePath).ToList();
            // A copy, so later changes to the caller's list do not change what is shown; null
            // shows an empty queue.
            _printQueue = new List<PrintJobAttributes>(printQueue ?? new List<PrintJobAttributes>());

            lvQueue.BeginUpdate();
            lvQueue.Items.Clear();
            foreach (var job in _printQueue)
            {
                var item = new ListViewItem(job.JobTitle) { Tag = job, Checked = checkedPaths.Contains(job.FilePath) };
                // HasPHI is nullable; null shows as "No".
                item.SubItems.Add(job.HasPHI == true ? "Yes" : "No");
                lvQueue.Items.Add(item);
            }
            lvQueue.EndUpdate();

            // Clearing the items drops the selection, so the actions go back to the prompt.
            LoadActions(null);
            UpdateUploadButton();
        }

        private List<PrintJobAttributes> CheckedPrintJobs()
        {
            // Each item's Tag is the job set in ShowPrintQueue.
            return lvQueue.CheckedItems.Cast<ListViewItem>().Select(x => (PrintJobAttributes)x.Tag).ToList();
        }

        private void lvQueue_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateUploadButton();
        }

        private void lvQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Actions are offered only when exactly one job is selected.
            LoadActions(lvQueue.SelectedItems.Count == 1 ? (PrintJobAttributes)lvQueue.SelectedItems[0].Tag : null);
        }

        /// <summary>
        /// Lists the actions of the selected job, after the "Actions" prompt.
        /// </summary>
        private void LoadActions(PrintJobAttributes job)
        {
            cboActions.Items.Clear();
            // The prompt is always at index 0.
            cboActions.Items.Add(new ComboItem { ID = (int)PrintQueueAction.Actions, Text = "Actions" });
            if (job != null)
            {
                cboActions.Items.Add(new ComboItem { ID = (int)PrintQueueAction.Rename, Text = "Rename" });
                // Only one of mark or unmark is offered; null counts as not PHI, so a job with
                // HasPHI null gets Actions, Rename, Mark as PHI and Remove.
                if (job.HasPHI == true)
                    cboActions.Items.Add(new ComboItem { ID = (int)PrintQueueAction.UnmarkAsPHI, Text = "Unmark as PHI" });
                else
                    cboActions.Items.Add(new ComboItem { ID = (int)PrintQueueAction.MarkAsPHI, Text = "Mark as PHI" });
                cboActions.Items.Add(new ComboItem { ID = (int)PrintQueueAction.Remove, Text = "Remove" });
            }
            // This raises SelectedIndexChanged, which returns early for the prompt.
            cboActions.SelectedIndex = 0;
            cboActions.Enabled = job != null;
        }

        private void cboActions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The prompt check keeps LoadActions' reset to index 0 from running an action.
            if (!(cboActions.SelectedItem is ComboItem action) || action.ID == (int)PrintQueueAction.Actions || lvQueue.SelectedItems.Count != 1)
                return;

            var item = lvQueue.SelectedItems[0];
            if (action.ID == (int)PrintQueueAction.Rename)
            {
                // The job's name becomes editable in place; AfterLabelEdit does the rename.
                lvQueue.LabelEdit = true;
                // BeginEdit only works while LabelEdit is true.
                item.BeginEdit();
                return;
            }
            RunAction((PrintJobAttributes)item.Tag, (PrintQueueAction)action.ID);
        }

        internal void RunAction(PrintJobAttributes job, PrintQueueAction action)
        {
            // Rename and the prompt have no case here and do nothing.
            switch (action)
            {
                case PrintQueueAction.MarkAsPHI:
                case PrintQueueAction.UnmarkAsPHI:
                    // The job's flag is changed in place before AppManager is told.
                    job.HasPHI = action == PrintQueueAction.MarkAsPHI;
                    _appManager.UpdateDocumentsInQueuePHIState(new List<PrintJobAttributes> { job });
                    break;
                case PrintQueueAction.Remove:
                    _appManager.RemovePrintJobs(new List<PrintJobAttributes> { job });
                    break;
            }
        }

        private void lvQueue_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Turned off again so later clicks do not start edits.
            lvQueue.LabelEdit = false;
            // The list shows the job's own title, set by AppManager, so the typed text is dropped.
            e.CancelEdit = true;
            // null: the edit was cancelled.
            if (e.Label == null)
            {
                LoadActions(null);
                return;
            }
            // e.Item is the index of the edited item.
            RenamePrintJob((PrintJobAttributes)lvQueue.Items[e.Item].Tag, e.Label);
            // Queued to run after this handler, redrawing from _printQueue so the item shows the
            // job's title as it stands after the rename.
            BeginInvoke(new Action(() => ShowPrintQueue(_printQueue)));
        }

        internal void RenamePrintJob(PrintJobAttributes job, string newName)
        {
            // Only OK goes on to the rename; every other result is shown as an error.
            var validation = _appManager.ValidatePrintJobName(job, newName);
            if (validation != RenamePrintJobValidation.OK)
            {
                ShowMessage(RenameValidationMessage(validation), true);
                return;
            }

            if (_appManager.RenamePrintJob(job, newName))
                ShowMessage(string.Format("The document was renamed to {0}.", newName));
            else
                ShowMessage("The document could not be renamed.", true);
        }

        internal static string RenameValidationMessage(RenamePrintJobValidation validation)
        {
            switch (validation)
            {
                case RenamePrintJobValidation.ErrorNewNameNotSet:
                    return "Please enter a name for the document.";
                case RenamePrintJobValidation.ErrorInvalidCharacter:
                    return "The name contains a character that a file name cannot have.";
                case RenamePrintJobValidation.ErrorPathTooLong:
                    return "The name is too long.";
                case RenamePrintJobValidation.ErrorDocWithSameNameExists:
                    return "A document with this name is already in the queue.";
                // Covers OK and any value without its own case.
                default:
                    return "The name can be used.";
            }
        }

        #endregion "Print queue"

        #region "Upload"

        private async void btnUpload_Click(object sender, EventArgs e)
        {
            await UploadCheckedPrintJobs();
        }

        /// <summary>
        /// Uploads the checked jobs to the destination, marks the uploaded PHI jobs, removes the
        /// uploaded files and reports both outcomes.
        /// </summary>
        internal async Task UploadCheckedPrintJobs()
        {
            var printJobs = CheckedPrintJobs();
            // Same rule as the Upload button, also holding when this is called other than by the
            // button.
            if (_destination == null || printJobs.Count == 0)
                return;

            // Off during the upload so a second click cannot start another; finally works out its
            // state again.
            btnUpload.Enabled = false;
            SetBusy(true);
            try
            {
                // Checked once before any upload; when the session has ended nothing is uploaded
                // and finally still runs.
                if (!await _appManager.CheckActiveSession())
                {
                    ShowMessage("Your session has ended. Please sign in again.", true);
                    return;
                }

                var uploaded = new List<PrintJobAttributes>();
                var failed = new List<PrintJobAttributes>();
                var reasons = new List<string>();
                foreach (var printJob in printJobs)
                {
                    // Not awaited; jobs are uploaded one after another in the order they are
                    // checked.
                    var response = _appManager.UploadPrintJob(printJob, _destination);
                    if (response.JobResult == UploadPendingJobResultEnum.OK)
                    {
                        // Left null when the response has no document.
                        printJob.DocumentId = response.ResponseUploadDocument.Document?.Id;
                        uploaded.Add(printJob);
                    }
                    else
                    {
                        failed.Add(printJob);
                        // Joined below with "; ", so two failures read "A: r1; B: r2", where r1
                        // and r2 are their result values.
                        reasons.Add(string.Format("{0}: {1}", printJob.JobTitle, response.JobResult));
                    }
                }

                // Runs after the uploads because marking uses the DocumentId set above.
                var phiJobs = uploaded.Where(x => x.HasPHI == true).ToList();
                if (phiJobs.Count > 0)
                {
                    _appManager.MarkDocumentsAsPHI(phiJobs);
                }

                // Only uploaded jobs are removed; failed ones stay in the queue.
                _appManager.RemovePrintJobs(uploaded);
                _appManager.ReportSucceededPrintJobs(uploaded);
                _appManager.ReportFailedPrintJobs(failed, string.Join("; ", reasons));
            }
            finally
            {
                SetBusy(false);
                UpdateUploadButton();
            }
        }

        private void UpdateUploadButton()
        {
            btnUpload.Enabled = _destination != null && lvQueue.CheckedItems.Count > 0;
        }

        #endregion "Upload"

        #region "Status"

        private void ShowMessage(string message, bool isError = false)
        {
            lblMessage.ForeColor = isError ? Color.Firebrick : SystemColors.ControlText;
            lblMessage.Text = message;
        }

        private void SetBusy(bool busy)
        {
            picSpinner.Visible = busy;
            // The spinner animates only while busy; the picture keeps its last frame.
            tmrSpinner.Enabled = busy;
        }

        private void tmrSpinner_Tick(object sender, EventArgs e)
        {
            // Twelve steps make one turn: 0, 30, ... 330, then 0 again.
            _spinnerAngle = (_spinnerAngle + 30) % 360;
            var previous = picSpinner.Image;
            // Always rotates the source, not the last frame, so frames do not degrade.
            picSpinner.Image = HelperUtil.RotateImage(_spinnerImage, _spinnerAngle);
            // The frame being replaced is disposed unless it is the source bitmap.
            if (previous != null && previous != _spinnerImage)
                previous.Dispose();
        }

        #endregion "Status"
    }
}
