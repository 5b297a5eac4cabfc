/*
 * Lists outcomes of uploading a pending print job: success or a failure reason.
 */
namespace eBinderPrinterV3.Controllers
{
    internal enum UploadPendingJobResultEnum
    {
        OK,
        ErrorUploadBinderIdNotFound,
        ErrorFailed,
        NotLoggedIn,
        ErrorFileDoesNotExist
    }
}
