/*
 * Binder deletion response; it adds no fields to ResponseBase.
 */
namespace Landevio.eBinder.Models
{
    public class ResponseDeleteBinder : ResponseBase
    {
    }
}
