/*
 * Describes one print job, parsed from a file name whose parts are separated by "$$"; ToString
 * shows the job title, for example in a list.
 */
using System.IO;

namespace eBinderPrinterV3.Models
{
    internal class PrintJobAttributes
    {
        internal string PrinterName { get; set; }
        internal string ServerName { get; set; }
        internal string JobUsername { get; set; }
        internal string Date { get; set; }
        internal string Time { get; set; }
        internal string JobId { get; set; }
        public string JobTitle { get; internal set; }
        internal string FilePath { get; set; }
        public bool? HasPHI { get; internal set; }
        internal string DocumentId { get; set; }
        internal PrintJobAttributes()
        {

        }

        internal PrintJobAttributes(string jobFilePath)
        {
            // Example: "Printer$$Server$$user$$d$$t$$42$$Report.pdf.eBinder" gives seven parts
            // with JobTitle "Report.pdf", because only the last extension is stripped; any parts
            // after the seventh are dropped.
            string[] attribs = Path.GetFileNameWithoutExtension(jobFilePath).Split(new string[] { "$$" }, System.StringSplitOptions.None);
            if (attribs.Length >= 7)
            {
                PrinterName = attribs[0];
                ServerName = attribs[1];
                JobUsername = attribs[2];
                Date = attribs[3];
                Time = attribs[4];
                JobId = attribs[5];
                JobTitle = attribs[6];
                FilePath = jobFilePath;
            }
            else
            {
                // With fewer than seven parts, the whole name without its extension becomes the
                // title and the other fields stay null.
                JobTitle = Path.GetFileNameWithoutExtension(jobFilePath);
                FilePath = jobFilePath;
            }
        }

        public override string ToString()
        {
            return JobTitle;
        }
    }
}
