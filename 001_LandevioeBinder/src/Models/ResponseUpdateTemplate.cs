namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Response received when sending update template request
    /// </summary>
    public class ResponseUpdateTemplate : ResponseBase
    {

    }

}
