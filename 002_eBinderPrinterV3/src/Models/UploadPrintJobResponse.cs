/*
 * Pairs the document-upload response from the server with the pending-job result code for one
 * upload.
 */
using eBinderPrinterV3.Controllers;
using Landevio.eBinder.Models;

namespace eBinderPrinterV3.Models
{
    internal class UploadPrintJobResponse
    {
        internal ResponseUploadDocument ResponseUploadDocument { get; set; }
        internal UploadPendingJobResultEnum JobResult { get; set; }
    }
}
