/*
 * Coordinates the local print-job queue, the selected team and container, and calls to the remote
 * document API, and reports every change to the UI through the StateChanged and ApiError events.
 * Printed files are found under PrintJobsLocalPath by scanning for the file extension, and only
 * files whose access rules give the current Windows user full control are kept. The queue, the
 * team and the container live in one static state object, so every instance of the class reads and
 * writes the same data. Most actions end with a call to RefreshPrintQueue, which rebuilds the
 * queue from disk and then raises PrintQueueUpdated. The remote calls check the session first and
 * return null or a failure result rather than throwing.
 */
using Landevio.eBinder.Models;
using eBinderPrinterV3.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace eBinderPrinterV3.Controllers
{
    public sealed class AppManager
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Used both as the search pattern when scanning for jobs and as the suffix when a new file
        /// name is built during a rename.
        /// </summary>
        private static readonly string EXTENSION = ".eBinder";

        /// <summary>
        /// Static, so the queue, the team and the container are shared by every AppManager instance
        /// and persist across them.
        /// </summary>
        private static Models.AppVolatileState appState = new Models.AppVolatileState();
        private static PrintJobMonitor printJobMonitor = null;

        /// <summary>
        /// Read once, when the type is first used, so a later change to Config.Instance.LocalPath
        /// does not affect scanning or monitoring.
        /// </summary>
        internal static readonly string PrintJobsLocalPath = Models.Config.Instance.LocalPath;
        /// <summary>
        /// Compared with &gt;=, so a built path of 259 characters passes and one of 260 fails.
        /// </summary>
        private static readonly int MaxPathLength = 260;

        internal event EventHandler ApiError;
        internal class ApiErrorEventArgs : EventArgs
        {
            internal string ErrorMessage { get; set; }

            internal ApiErrorEventArgs() : base() { }

            internal ApiErrorEventArgs(string errorMessage)
            {
                this.ErrorMessage = errorMessage;
            }
        }

        internal void OnApiError(ApiErrorEventArgs e)
        {
            // Raised with a null sender, so handlers must rely on ErrorMessage alone.
            ApiError?.Invoke(null, e);
        }

        internal event EventHandler<StateChangedEventArgs> StateChanged;
        internal class StateChangedEventArgs : EventArgs
        {
            internal ChangeTypeEnum ChangeType { get; set; }
            internal string Message { get; set; }
            internal string MessageTitle { get; set; }
            internal string QueuedFilename { get; set; }
            /// <summary>
            /// Initialised to an empty list so that handlers can enumerate it even for change types
            /// that never fill it.
            /// </summary>
            internal List<Models.PrintJobAttributes> PendingQueue { get; set; }

            internal StateChangedEventArgs() : base()
            {
                this.PendingQueue = new List<Models.PrintJobAttributes>();
            }
        }

        internal enum ChangeTypeEnum
        {
            TeamUpdated,
            ContainerSelected,
            PrintJobsUploaded,
            PrintJobsFailed,
            PrintQueueUpdated,
            DocumentPrinted,
            MarkAsPHIFailed
        }
        private readonly Interfaces.IApiClientAdapter _apiClient;
        private readonly Interfaces.IAuthAdapter _authAdapter;
        private readonly Interfaces.IIOHelper _IOHelper;

        internal void OnStateChanged(StateChangedEventArgs e)
        {
            // Like ApiError, raised with a null sender.
            StateChanged?.Invoke(null, e);
        }

        public AppManager(Interfaces.IApiClientAdapter apiClient, Interfaces.IIOHelper IOHelper, Interfaces.IAuthAdapter authAdapter)
        {
            _apiClient = apiClient;
            _IOHelper = IOHelper;
            _authAdapter = authAdapter;
        }

        internal void InitializePrintJobMonitor(ISynchronizeInvoke context)
        {
            // Each call replaces the static monitor, so any earlier monitor should be detached
            // first, or its handlers stay subscribed.
            printJobMonitor = new PrintJobMonitor(PrintJobsLocalPath, _IOHelper);
            printJobMonitor.DocumentPrinted += PrintJobMonitor_DocumentPrinted;
            printJobMonitor.DocumentDeleted += PrintJobMonitor_DocumentDeleted;
            printJobMonitor.StartMonitor(context);
            log.Info("Initialized Print Job Monitor");
        }

        internal void DetachPrintJobMonitor()
        {
            // Does nothing if the monitor was never initialised.
            if (printJobMonitor != null)
            {
                printJobMonitor.DocumentPrinted -= PrintJobMonitor_DocumentPrinted;
                printJobMonitor.DocumentDeleted -= PrintJobMonitor_DocumentDeleted;
                printJobMonitor.StopMonitor();
            }
        }

        private void PrintJobMonitor_DocumentDeleted(object sender, EventArgs e)
        {
            // A deleted file is handled only by rescanning the folder, and the rescan raises
            // PrintQueueUpdated.
            RefreshPrintQueue();
        }

        internal void PrintJobMonitor_DocumentPrinted(object sender, DocumentPrintedEventArgs e)
        {
            // Failed print events are ignored, with no state change and no cleanup.
            if (!e.Success)
                return;

            // Builds a folder under CommonApplicationData and creates it on demand. The file of
            // the same name there is deleted when no user is signed in.
            string commonWritePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Models.CustomSettings.APPLICATION_NAME, Models.CustomSettings.PRINTJOB_FOLDER_NAME);
            if (!_IOHelper.DirectoryExists(commonWritePath))
                _IOHelper.CreateDirectory(commonWritePath);

            string tempFileNameWithPath = System.IO.Path.Combine(commonWritePath, System.IO.Path.GetFileName(e.FileName));
            string fileName = e.FileName;
            if (Models.CustomSettings.IsAuthenticated)
            {
                // The rescan rebuilds DocumentsInQueue from disk; the document is appended only
                // when the scan did not already match its file.
                RefreshPrintQueue();
                var docAttribs = new Models.PrintJobAttributes(e.FileName);
                var fileTitle = docAttribs.JobTitle;
                // Compares by FilePath, so a file the rescan already loaded is not added twice.
                // The event then carries the shared queue itself, not a copy, and a later rescan
                // clears and refills the list that handlers hold.
                if (!appState.DocumentsInQueue.Any(x => x.FilePath == docAttribs.FilePath))
                    appState.DocumentsInQueue.Add(docAttribs);
                // Raised after the PrintQueueUpdated event that RefreshPrintQueue just fired, so
                // listeners see both events in that order.
                OnStateChanged(new StateChangedEventArgs()
                {
                    ChangeType = ChangeTypeEnum.DocumentPrinted,
                    Message = string.Format("A new document is available: {0}.", fileTitle),
                    QueuedFilename = fileName,
                    PendingQueue = appState.DocumentsInQueue
                });
            }
            else
            {
                _IOHelper.DeleteFile(tempFileNameWithPath);
            }
        }

        internal void ScanLocalPathForPrintedDocuments()
        {
            // back up PHI settings of current documents in queue
            var currentDocumentsInQueue = new List<Models.PrintJobAttributes>();
            // Only entries flagged true are kept, so a flag of true survives the rebuild and any
            // other entry comes back as the new PrintJobAttributes sets it.
            currentDocumentsInQueue.AddRange(appState.DocumentsInQueue.Where(x => x.HasPHI == true));

            // clear currently loaded documents, to be re-built
            appState.DocumentsInQueue.Clear();

            // If the folder is missing the queue stays empty, because it was already cleared
            // above.
            if (_IOHelper.DirectoryExists(PrintJobsLocalPath))
            {
                var filesInFolder = _IOHelper.GetFiles(PrintJobsLocalPath, String.Format("*{0}", EXTENSION));
                foreach (string file in filesInFolder)
                {
                    // check if authenticated user has sufficient permissions to the file
                    if (HasCorrectFilePrivileges(file))
                    {
                        // create job attribute object from file name
                        Models.PrintJobAttributes printJobAttributes = new Models.PrintJobAttributes(file);

                        // check if the document exists in backup list and restore PHI state
                        if (currentDocumentsInQueue.Select(x => x.FilePath).Contains(printJobAttributes.FilePath))
                        {
                            // An entry is found in the backup by FilePath, but its flag is taken
                            // from the backup entry with the same JobId. If no JobId matches,
                            // FirstOrDefault yields false.
                            printJobAttributes.HasPHI = currentDocumentsInQueue.Where(x => x.JobId == printJobAttributes.JobId).Select(x => x.HasPHI).FirstOrDefault();
                        }

                        // add to documents in queue
                        appState.DocumentsInQueue.Add(printJobAttributes);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each job's HasPHI onto the queued entry with the same FilePath, then rescans.
        /// Flags set to true survive the rescan through the backup in
        /// ScanLocalPathForPrintedDocuments.
        /// </summary>
        internal void UpdateDocumentsInQueuePHIState(List<Models.PrintJobAttributes> printJobs)
        {
            printJobs.ForEach(job =>
            {
                // A job whose FilePath is no longer in the queue is passed over.
                var queued = appState.DocumentsInQueue.Where(x => x.FilePath == job.FilePath).FirstOrDefault();
                if (queued != null)
                    queued.HasPHI = job.HasPHI;
            });

            RefreshPrintQueue();
        }

        /// <summary>
        /// Returns true only when some rule that applies to the user or one of the user's groups
        /// allows all four of Read, ReadAndExecute, Write and Delete, and no applying rule denies
        /// any of them first. A failure while reading the ACL or the identity counts as no access.
        /// </summary>
        private bool HasCorrectFilePrivileges(string path)
        {
            AuthorizationRuleCollection rules;
            WindowsIdentity identity;
            try
            {
                // get file permissions
                FileSecurity security = new FileSecurity(path, AccessControlSections.Access);
                // Both explicit and inherited rules are returned, identified by SID, so their
                // IdentityReference strings can be compared with the user's SID string.
                rules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
                identity = WindowsIdentity.GetCurrent();
            }
            catch (Exception ex)
            {
                log.DebugFormat("Exception while checking file privileges: {0}", ex);
                return false;
            }
            var hasFullControl = false;
            // The SID string of the current user, for example of the form S-1-5-21-..., is
            // compared with each rule's identity. Groups are matched through identity.Groups.
            string currentLoggedInUser = identity.User.Value;

            // The identity holds a token handle, released when the rules have been read.
            using (identity)
            foreach (FileSystemAccessRule rule in rules)
            {
                // Check if the rule applies to the current user or any group the user is a member of
                if (rule.IdentityReference.ToString() == currentLoggedInUser || identity.Groups.Contains(rule.IdentityReference))
                {
                    // Check for Deny rules
                    if (rule.FileSystemRights.HasFlag(FileSystemRights.Read) ||
                        rule.FileSystemRights.HasFlag(FileSystemRights.ReadAndExecute) ||
                        rule.FileSystemRights.HasFlag(FileSystemRights.Write) ||
                        rule.FileSystemRights.HasFlag(FileSystemRights.Delete))
                    {
                        // A deny rule ends the check at once, even if an earlier allow rule
                        // already set full control. For example, a group Deny Write found after a
                        // user Allow FullControl returns false.
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            return false; // Explicit deny found, no access
                        }
                    }

                    // Check for Allow rules
                    if (rule.FileSystemRights.HasFlag(FileSystemRights.Read) &&
                        rule.FileSystemRights.HasFlag(FileSystemRights.ReadAndExecute) &&
                        rule.FileSystemRights.HasFlag(FileSystemRights.Write) &&
                        rule.FileSystemRights.HasFlag(FileSystemRights.Delete) &&
                        rule.AccessControlType == AccessControlType.Allow)
                    {
                        // One allow rule must carry all four rights by itself. Separate Read and
                        // Write allow rules never set this flag.
                        hasFullControl = true;
                    }
                }
            }
            return hasFullControl;
        }

        /// <summary>Retrieves a collection of queued print jobs from the selected printer location.</summary>
        internal List<string> CollectPrintJobs()
        {
            // Same common folder as in PrintJobMonitor_DocumentPrinted. Every file in it is
            // returned, with no extension filter, and an empty list is returned when the folder
            // does not exist.
            string commonWritePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Models.CustomSettings.APPLICATION_NAME, Models.CustomSettings.PRINTJOB_FOLDER_NAME);
            List<string> pendingPrintJobs = new List<string>();
            if (_IOHelper.DirectoryExists(commonWritePath))
            {
                pendingPrintJobs = _IOHelper.GetFiles(commonWritePath).ToList<string>();
            }
            return pendingPrintJobs;
        }

        /// <summary>Uploads a document to eBinder, and handles the result.
        /// Status codes may be: OK: successfully uploaded; ErrorFileDoesNotExist: file not found; ErrorFailed: an error was encountered. 
        /// When Status is OK, the name of the uploaded file is also returned.
        /// </summary>
        internal Models.UploadPrintJobResponse UploadPrintJob(Models.PrintJobAttributes printJob, ContainerModel destination)
        {
            Models.UploadPrintJobResponse response = new Models.UploadPrintJobResponse();
            // The checks run in order: a missing file returns ErrorFileDoesNotExist before the
            // login is checked, and a null user returns NotLoggedIn before any file read.
            if (!_IOHelper.FileExists(printJob.FilePath))
            {
                response.JobResult = UploadPendingJobResultEnum.ErrorFileDoesNotExist;
                return response;
            }

            var currentUser = _authAdapter.GetCurrentUser();
            if (currentUser == null)
            {
                response.JobResult = UploadPendingJobResultEnum.NotLoggedIn;
                return response;
            }

            try
            {
                byte[] bytes;
                using (var fileStream = _IOHelper.OpenRead(printJob.FilePath))
                {
                    // The capacity comes from the file length cast to int, and the position is
                    // reset to 0 so the helper reads from the start.
                    using (var tempMemoryStream = new System.IO.MemoryStream((int)fileStream.Length))
                    {
                        fileStream.CopyTo(tempMemoryStream);
                        tempMemoryStream.Position = 0;
                        // The buffered file goes to HelperUtil.DecryptDataFromStream with a null
                        // first argument and LocalMachine scope, and the bytes it returns become
                        // the upload payload.
                        bytes = Utilities.HelperUtil.DecryptDataFromStream(null, System.Security.Cryptography.DataProtectionScope.LocalMachine, tempMemoryStream);
                    }
                }
                var filename = printJob.JobTitle;
                var teamId = GetCurrentTeamId();
                // Maps the destination type to API ids. A binder sends only its own Id; a folder
                // sends its BinderId plus its Id as folderId; a document sends its BinderId plus
                // its Id as documentId. Any other type sends BinderId and two nulls.
                var binderId = destination.Type == "binder" ? destination.Id : destination.BinderId;
                var folderId = destination.Type == "folder" ? destination.Id : null;
                var documentId = destination.Type == "document" ? destination.Id : null;
                ResponseUploadDocument responseUploadDocument = null;
                // Blocks the caller until the upload finishes. An exception inside the task
                // reaches the catch below wrapped in an AggregateException, and the result becomes
                // ErrorFailed.
                Task.Run(() => { responseUploadDocument = _apiClient.UploadDocument(GetCurrentTeamId(), binderId, folderId, documentId, filename, filename, bytes, "printer"); }).Wait();
                response.ResponseUploadDocument = responseUploadDocument;

                // The API response is attached in both cases, so callers can inspect its error
                // details on ErrorFailed.
                if (!responseUploadDocument.HasError)
                {
                    response.JobResult = UploadPendingJobResultEnum.OK;
                }
                else
                {
                    response.JobResult = UploadPendingJobResultEnum.ErrorFailed;
                }

                return response;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("There was an error while uploading a job. Error: {0}", ex.Message);
                response.JobResult = UploadPendingJobResultEnum.ErrorFailed;
                return response;
            }
        }

        internal async Task<bool> CheckActiveSession()
        {
            // A missing API client fails the check without asking the auth adapter, and an invalid
            // token fails it after the await.
            bool hasError = (_apiClient == null);

            // Validate if the current life cycle of access token still valid
            if(!hasError)
            {
                hasError = !await _authAdapter.IsAccessTokenValid();
            }

            // Return error if api client or access token is no longer active
            if (hasError)
            {
                log.Error("Session is inactive");
                return false;
            }

            return true;
        }

        /// <summary>Removes the locally saved .eBinder files from their holding folder. Used after a successful API upload.</summary>
        internal void RemovePrintJobs(List<Models.PrintJobAttributes> printJobs)
        {
            // A null list returns without a rescan. An empty list still triggers
            // RefreshPrintQueue.
            if (printJobs == null)
                return;

            printJobs.ForEach(p => 
            {
                // Paths that no longer exist are skipped, so a job already removed by other means
                // does not cause an error.
                if (_IOHelper.FileExists(p.FilePath))
                    _IOHelper.DeleteFile(p.FilePath);
            });
            // Refresh the display
            RefreshPrintQueue();
        }

        internal void ReportSucceededPrintJobs(List<Models.PrintJobAttributes> printJobs)
        {
            // No event is raised for an empty list. A count of 3 gives "3 documents have been
            // successfully uploaded."
            if (printJobs == null || printJobs.Count() == 0)
                return;
            var count = printJobs.Count();
            OnStateChanged(new StateChangedEventArgs()
            {
                ChangeType = ChangeTypeEnum.PrintJobsUploaded,
                MessageTitle = "Upload Success",
                Message = string.Format("{0} document{1} have been successfully uploaded.", count, (count > 1 ? "s" : ""))
            });
        }

        internal void ReportFailedPrintJobs(List<Models.PrintJobAttributes> printJobs, string reason)
        {
            // The reason is written only to the log. The UI message carries just the count, for
            // example "2 documents failed to upload. Please try again."
            if (printJobs == null || printJobs.Count() == 0)
                return;
            var count = printJobs.Count();
            var message = string.Format("{0} document{1} failed to upload. Please try again.", count, (count > 1 ? "s" : ""));
            log.ErrorFormat("{0} {1}", message, reason);
            OnStateChanged(new StateChangedEventArgs()
            {
                ChangeType = ChangeTypeEnum.PrintJobsFailed,
                MessageTitle = "Upload Failed",
                Message = message
            });
        }

        internal void ReportFailedMarkDocumentsAsPHI(string messageTitle, string message)
        {
            // Logs the title and the message together, then forwards both unchanged to
            // StateChanged listeners as MarkAsPHIFailed.
            log.ErrorFormat("{0} {1}", messageTitle, message);
            OnStateChanged(new StateChangedEventArgs()
            {
                ChangeType = ChangeTypeEnum.MarkAsPHIFailed,
                MessageTitle = messageTitle,
                Message = message
            });
        }

        internal Enums.RenamePrintJobValidation ValidatePrintJobName(Models.PrintJobAttributes printJob, string newPrintJobName)
        {
            // The checks run in order: an empty name, an invalid character, the path length, then
            // a name clash. A name like ".eBinder" has an empty base name, so it fails the first
            // check.
            if (String.IsNullOrWhiteSpace(System.IO.Path.GetFileNameWithoutExtension(newPrintJobName)))
            {
                return Enums.RenamePrintJobValidation.ErrorNewNameNotSet;
            }
            if (newPrintJobName.Any(x => System.IO.Path.GetInvalidFileNameChars().Contains(x)))
            {
                return Enums.RenamePrintJobValidation.ErrorInvalidCharacter;
            }
            var ext = String.Format("{0}{1}", printJob.JobTitle, EXTENSION);
            // Removes the last occurrence of the title plus the extension from the full path,
            // leaving the directory and any prefix. For example, C:\q\Report.eBinder with title
            // Report and new name New becomes C:\q\New.eBinder.
            var newPath = printJob.FilePath.Remove(printJob.FilePath.LastIndexOf(ext), ext.Length);
            var newFileName = String.Format("{0}{1}{2}", newPath, newPrintJobName, EXTENSION);

            if (newFileName.Length >= MaxPathLength)
            {
                return Enums.RenamePrintJobValidation.ErrorPathTooLong;
            }

            // Keeping the same title skips the clash check, so a file never conflicts with itself.
            if (!newPrintJobName.Equals(printJob.JobTitle) && _IOHelper.FileExists(newFileName))
            {
                return Enums.RenamePrintJobValidation.ErrorDocWithSameNameExists;
            }

            return Enums.RenamePrintJobValidation.OK;
        }

        internal bool RenamePrintJob(Models.PrintJobAttributes printJob, string newPrintJobName)
        {
            // The same validation runs again here, so a caller cannot rename with an invalid name
            // even if it skipped ValidatePrintJobName.
            if (ValidatePrintJobName(printJob, newPrintJobName) != Enums.RenamePrintJobValidation.OK)
            {
                return false;
            }

            try
            {
                string filename = System.IO.Path.GetFileName(printJob.FilePath);
                string ext = String.Format("{0}{1}", printJob.JobTitle, EXTENSION);
                // Works on the file name only, so the rename target is a bare name, for example
                // 123_Report.eBinder becomes 123_New.eBinder. The queued entry's FilePath is then
                // rebuilt with the original directory.
                string newPath = filename.Remove(filename.LastIndexOf(ext), ext.Length);
                string newFileName = String.Format("{0}{1}{2}", newPath, newPrintJobName, EXTENSION);
                _IOHelper.RenameFile(printJob.FilePath, newFileName);

                // Updates the in-memory entry directly instead of rescanning, so no
                // PrintQueueUpdated event is raised here.
                var tasks = appState.DocumentsInQueue.Where(x => x.FilePath == printJob.FilePath);
                var pjData = tasks.FirstOrDefault();
                if (pjData != null)
                {
                    pjData.JobTitle = newPrintJobName;
                    pjData.FilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(printJob.FilePath), newFileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Renaming document failed! {0}", ex);
                return false;
            }
        }

        internal string GetCurrentTeamId()
        {
            return appState.CurrentTeamId;
        }

        internal string GetCurrentTeamName()
        {
            return appState.CurrentTeamName;
        }

        /// <summary>Sets the current (selected) team to a new value.</summary>
        /// <param name="teamId">The GUID for a team</param>
        /// <param name="teamName">The display name for a team</param>
        internal void SetCurrentTeam(string teamId, string teamName)
        {
            appState.CurrentTeamId = teamId;
            appState.CurrentTeamName = teamName;
            // The selected container is cleared, so one chosen under the previous team is not
            // kept. Only TeamUpdated is raised, not ContainerSelected.
            appState.CurrentContainer = null;
            OnStateChanged(new StateChangedEventArgs() { ChangeType = ChangeTypeEnum.TeamUpdated, Message = String.Format("Team {0} selected.", teamName) });
        }

        internal void SetCurrentContainer(Landevio.eBinder.Models.ContainerModel containerModel)
        {
            appState.CurrentContainer = containerModel;
            OnStateChanged(new StateChangedEventArgs() { ChangeType = ChangeTypeEnum.ContainerSelected });
        }

        /// <summary>Gets and displays the latest queue of print jobs.</summary>
        internal void RefreshPrintQueue()
        {
            ScanLocalPathForPrintedDocuments();
            // Handlers get a copy of the queue, so a later rescan does not change a list they
            // already hold.
            OnStateChanged(new StateChangedEventArgs() { ChangeType = ChangeTypeEnum.PrintQueueUpdated, PendingQueue = new List<Models.PrintJobAttributes>(appState.DocumentsInQueue) });
        }

        internal void ExitApplication()
        {
            System.Windows.Forms.Application.Exit();
        }

        internal async Task<List<TeamModel>> GetAvailableTeams()
        {
            try
            {

                // An inactive session returns null without raising ApiError. Only API errors and
                // exceptions raise ApiError.
                if (!await this.CheckActiveSession())
                    return null;

                var response = _apiClient.GetTeams();
                if (response.HasError)
                {
                    // Only this lookup writes the API error to the log. The binder and folder
                    // lookups raise ApiError without logging it.
                    log.Error("Get teams has error: " + response.Error);
                    OnApiError(new ApiErrorEventArgs(response.Message));
                    return null;
                }
                else
                {
                    var holder = response.Teams;
                    if (holder == null)
                    {
                        holder = new List<TeamModel>();
                    }
                    else
                    {
                        // Sorted by Name with NaturalComparer, and a null list from the API
                        // becomes an empty one, so a non-null result is always a list.
                        holder = holder.OrderBy(x => x.Name, new Utilities.NaturalComparer()).ToList();
                    }
                    return holder;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("There was an error while retrieving teams. Error: {0}", ex.Message);
                OnApiError(new ApiErrorEventArgs("There was an error while retrieving teams.  Please log off and log in again."));
                return null;
            }
        }

        internal async Task<List<ContainerModel>> GetAllBinders()
        {
            try
            {
                if (!await this.CheckActiveSession())
                    return null;

                // Uses the current team from the shared state, so SetCurrentTeam must be called
                // first for the right binders to be returned.
                var response = _apiClient.GetBinders(GetCurrentTeamId());
                if (response.HasError)
                {
                    OnApiError(new ApiErrorEventArgs(response.Message));
                    return null;
                }
                else
                {
                    var holder = response.Binders;
                    if (holder == null)
                    {
                        holder = new List<ContainerModel>();
                    }
                    else
                    {
                        holder = holder.OrderBy(x => x.Name, new Utilities.NaturalComparer()).ToList();
                    }
                    return holder;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("There was an error while retrieving binders. Error: {0}", ex.Message);
                OnApiError(new ApiErrorEventArgs("There was an error while retrieving binders.  Please log off and log in again."));
                return null;
            }
        }

        internal async Task<List<ContainerModel>> GetFolders(string binderId, string folderId = null)
        {
            try
            {
                if (!await this.CheckActiveSession())
                    return null;

                ResponseBrowse response;
                // With no folderId the binder's root is browsed, otherwise the given folder. Both
                // use the current team.
                if (folderId == null)
                {
                    response = _apiClient.BrowseBinder(GetCurrentTeamId(), binderId, true, false);
                }
                else
                {
                    response = _apiClient.BrowseFolder(GetCurrentTeamId(), folderId, true, false);
                }
                if (response.HasError)
                {
                    OnApiError(new ApiErrorEventArgs(response.Message));
                    return null;
                }
                else
                {
                    // Returns the browsed root's child items sorted like teams and binders, or an
                    // empty list when there are none.
                    var holder = response.Root.Items;
                    if (holder == null)
                    {
                        holder = new List<ContainerModel>();
                    }
                    else
                    {
                        holder = holder.OrderBy(x => x.Name, new Utilities.NaturalComparer()).ToList();
                    }
                    return holder;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("There was an error while retrieving folders. Error: {0}", ex.Message);
                OnApiError(new ApiErrorEventArgs("There was an error while retrieving folders.  Please log off and log in again."));
                return null;
            }
        }

        /// <summary>
        /// Marks documents as PHI.
        /// </summary>
        /// <remarks>
        /// Returns a list containing the attached JobsAttributes from the provided list as HasPHI==true.
        /// </remarks>
        /// <param name="printJobAttributes"></param>
        /// <returns></returns>
        internal List<Models.PrintJobAttributes> MarkDocumentsAsPHI(List<Models.PrintJobAttributes> printJobAttributes)
        {
            List<Models.PrintJobAttributes> returnList = new List<Models.PrintJobAttributes>();
            string defaultLogMessage = "There was an error while marking documents as PHI";
            try
            {
                List<string> documentIds = printJobAttributes.Select(x => x.DocumentId).ToList();
                // Every job's DocumentId is sent in one call with the flag set to true.
                var response = _apiClient.UpdateDocumentsPIIFlag(documentIds, true);

                // An error result raises both ApiError and a MarkAsPHIFailed state change, and
                // returns an empty list.
                if (response == null || response.HasError)
                {
                    OnApiError(new ApiErrorEventArgs(response.Message));
                    ReportFailedMarkDocumentsAsPHI("Failed to mark documents as PHI", defaultLogMessage);
                    return returnList;
                }

                if (!response.HasError)
                {
                    // a document flag was not updated successfully, or not all documents were returned
                    if (response.Documents.Where(x => !x.HasPII).Any() || response.Documents.Count != printJobAttributes.Count)
                    {
                        string reason = "You don’t have the permissions to “Mark/Unmark PHI” in the location chosen. Please contact your team admin for further assistance.";
                        ReportFailedMarkDocumentsAsPHI("No PHI Permissions", reason);
                    }
                }

                // return all documents that have PHI flag
                return printJobAttributes.Where(x => response.Documents.Where(doc => doc.HasPII).Select(doc => doc.Id).Contains(x.DocumentId)).ToList();
            }
            catch (Exception ex)
            {
                // Any exception produces the generic ApiError and MarkAsPHIFailed events and an
                // empty list, the same outcome as an error response.
                log.ErrorFormat("{0} Error: {1}", defaultLogMessage, ex.Message);
                OnApiError(new ApiErrorEventArgs(defaultLogMessage));
                ReportFailedMarkDocumentsAsPHI("Failed to mark documents as PHI", defaultLogMessage);
                return returnList;
            }
        }
    }
}
