namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending a delete template request
    /// </summary>
    public class ResponseDeleteTemplate : ResponseBase
    {

    }

}
