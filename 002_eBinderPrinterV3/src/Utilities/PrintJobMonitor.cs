/*
 * Watches the job folder for printed files. It encrypts each new plain job into a uniquely named
 * .eBinder file, deletes the plain original and raises DocumentPrinted with the encrypted bytes.
 * Construction first scans the folder and processes any plain jobs left there. StartMonitor then
 * creates the folder if needed and starts the FileSystemWatcher, whose events run through the
 * given synchronizing object. Deleting an .eBinder file raises DocumentDeleted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using eBinderPrinterV3.Models;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// FileName is the encrypted .eBinder path, and Content holds its encrypted bytes rather than
    /// the printed data.
    /// </summary>
    public class DocumentPrintedEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public bool Success { get; set; }
    }

    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class PrintJobMonitor
    {
        private FileSystemWatcher fsw;
        public event EventHandler<DocumentPrintedEventArgs> DocumentPrinted;
        public event EventHandler DocumentDeleted;

        public string PrintJobTargetPath { get; set; }
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This extension marks jobs that are already encrypted. Both the watcher's Created handling
        /// and the startup scan skip these files, so a job is never encrypted twice.
        /// </summary>
        private static readonly string EXTENSION = ".eBinder";

        private readonly Interfaces.IIOHelper _IOHelper;

        public PrintJobMonitor(string printJobTargetPath, Interfaces.IIOHelper IOHelper)
        {
            PrintJobTargetPath = printJobTargetPath;
            _IOHelper = IOHelper;
            ScanFolderForUnprocessedJobs();
        }

        /// <summary>
        /// The synchronizing object marshals watcher events onto its thread, so the handler,
        /// including its sleep loop, runs there.
        /// </summary>
        public void StartMonitor(ISynchronizeInvoke synchronizingObject)
        {
            if (!Directory.Exists(PrintJobTargetPath))
            {
                Directory.CreateDirectory(PrintJobTargetPath);
            }

            fsw = new FileSystemWatcher(PrintJobTargetPath, "*.*")
            {
                SynchronizingObject = synchronizingObject,
                NotifyFilter = NotifyFilters.DirectoryName
            };

            // Adds file-name and attribute changes to the directory-name filter; only the Created
            // and Deleted events are subscribed.
            fsw.NotifyFilter = fsw.NotifyFilter | NotifyFilters.FileName | NotifyFilters.Attributes;
            fsw.Created += Fsw_eventHandler;
            fsw.Deleted += Fsw_eventHandler;

            try
            {
                fsw.EnableRaisingEvents = true;
            }
            catch (ArgumentException ex)
            {
                log.ErrorFormat("Could not create a file system watcher on folder {0} due to error {1}", PrintJobTargetPath, ex.Message);
                // Logs and rethrows, so the caller learns that the folder cannot be watched.
                throw;
            }
        }

        public void StopMonitor()
        {
            if (fsw != null)
            {
                fsw.EnableRaisingEvents = false;
                fsw.Dispose();
            }

        }

        private void Fsw_eventHandler(Object sender, FileSystemEventArgs e)
        {
            var sleepInterval = 100;
            // Plain job files drive processing when created, and .eBinder jobs are reported when
            // removed. The Created event of a written .eBinder file and the Deleted event of a
            // processed plain file are ignored.
            if (_IOHelper.GetExtention(e.FullPath).Equals(EXTENSION, StringComparison.InvariantCultureIgnoreCase) != (e.ChangeType == WatcherChangeTypes.Deleted)) return;
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    // Polls every 100 ms until the IO helper reports the file unlocked, so a job
                    // that is still being written is not read early.
                    while (_IOHelper.IsFileLocked(e.FullPath))
                    {
                        log.Info("Locked...Sleeping...");
                        Thread.Sleep(sleepInterval);
                    }
                    log.InfoFormat("Created: {0}", e.FullPath);
                    ProcessPrintedDocument(e.FullPath);
                    break;
                case WatcherChangeTypes.Deleted:
                    DocumentDeleted?.Invoke(null, EventArgs.Empty);
                    break;
            }
        }

        private void ScanFolderForUnprocessedJobs()
        {
            if (_IOHelper.DirectoryExists(PrintJobTargetPath))
            {
                // Case-insensitive filter on the marker extension, matching the check in
                // ProcessPrintedDocument.
                foreach (string item in _IOHelper.GetFiles(PrintJobTargetPath).Where(x => !x.EndsWith(EXTENSION, StringComparison.OrdinalIgnoreCase)))
                {
                    ProcessPrintedDocument(item);
                }
            }
        }

        private void ProcessPrintedDocument(string fullPath)
        {
            var ext = _IOHelper.GetExtention(fullPath);
            if (ext.Equals(EXTENSION, StringComparison.InvariantCultureIgnoreCase)) return;

            byte[] data = _IOHelper.ReadAllBytes(fullPath);

            var printJobAttributes = new PrintJobAttributes(fullPath);
            var jobTitle = printJobAttributes.JobTitle + ext;

            // Example: "Jobs\P$$S$$u$$d$$t$$5$$Report.pdf" has JobTitle "Report", so jobTitle is
            // "Report.pdf". Removing it leaves the folder and the prefix, and appending the unique
            // title and ".eBinder" gives "...$$5$$Report.pdf.eBinder", or "Report(1).pdf.eBinder"
            // if that title is taken.
            string tempFileName = string.Format("{0}{1}{2}", fullPath.Remove(fullPath.LastIndexOf(jobTitle), jobTitle.Length), GeneratePrintJobName(jobTitle), PrintJobMonitor.EXTENSION);
            using (FileStream fs = _IOHelper.CreateFile(tempFileName, data.Length, FileOptions.WriteThrough))
            {
                // The plain file is deleted only after its encrypted copy has been written;
                // LocalMachine scope ties decryption to this machine rather than to one user
                // account.
                HelperUtil.EncryptDataToStream(data, null, System.Security.Cryptography.DataProtectionScope.LocalMachine, fs);
                _IOHelper.DeleteFile(fullPath);
            }

            var arg = new DocumentPrintedEventArgs()
            {
                FileName = tempFileName,
                Content = _IOHelper.ReadAllBytes(tempFileName)
            };

            try
            {
                // Success is set before raising the event. If a handler throws, the error is
                // logged and the listeners are raised again with Success false.
                arg.Success = true;
                DocumentPrinted?.Invoke(null, arg);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("An exception occurred while processing a print job. {0}", ex.Message);
                arg.Success = false;
                DocumentPrinted?.Invoke(null, arg);
            }
        }

        internal string GeneratePrintJobName(string currentName)
        {
            // Only .eBinder files count as taken names. Each one's JobTitle keeps the inner
            // extension, so it compares directly with a title such as "Report.pdf".
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(currentName);
            var extension = _IOHelper.GetExtention(currentName);
            var PrintJobCollection = new System.Collections.Generic.List<PrintJobAttributes>();
            foreach (var item in _IOHelper.GetFiles(this.PrintJobTargetPath, string.Format("*{0}", PrintJobMonitor.EXTENSION)))
            {
                PrintJobCollection.Add(new PrintJobAttributes(item));
            }
            var counter = 0;
            // The counter grows from the original base name on each pass: "Report.pdf" becomes
            // "Report(1).pdf", then "Report(2).pdf", until no existing title matches. A name
            // without an extension becomes "Report(1)".
            while (PrintJobCollection.Where(x => x.JobTitle == currentName).Any())
            {
                currentName = string.IsNullOrWhiteSpace(extension) ? string.Format("{0}({1})", nameWithoutExtension, ++counter) : string.Format("{0}({1}){2}", nameWithoutExtension, ++counter, extension);
            }
            return currentName;
        }
    }
}
