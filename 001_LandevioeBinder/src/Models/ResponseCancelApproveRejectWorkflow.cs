namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending cancel approve or reject request
    /// </summary>
    public class ResponseCancelApproveRejectWorkflow : ResponseBase
    {
        
    }
}
