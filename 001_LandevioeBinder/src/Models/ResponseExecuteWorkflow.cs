namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when executing a workflow
    /// </summary>
    public class ResponseExecuteWorkflow : ResponseBase
    {
    }
    
}
