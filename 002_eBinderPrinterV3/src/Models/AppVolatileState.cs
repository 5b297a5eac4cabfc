/*
 * Holds session state in memory only: the selected team and container, plus the queued print jobs.
 * The constructor creates the queue empty, so it is never null.
 */
using System.Collections.Generic;
using Landevio.eBinder.Models;

namespace eBinderPrinterV3.Models
{
    internal class AppVolatileState
    {
        internal string CurrentTeamId { get; set; }
        internal string CurrentTeamName { get; set; }
        internal ContainerModel CurrentContainer { get; set; }
        internal List<PrintJobAttributes> DocumentsInQueue { get; set; }
        /// <summary>
        /// Resets the team and container selection but leaves DocumentsInQueue untouched.
        /// </summary>
        internal void ClearStatus()
        {
            CurrentTeamId = default;
            CurrentTeamName = default;
            CurrentContainer = default;
        }

        internal AppVolatileState()
        {
            DocumentsInQueue = new List<PrintJobAttributes>();
        }
    }
}
