/*
 * Enumerations for the kinds of model object and for the reason and method of a signature. Each
 * uses implicit values starting at zero.
 */
namespace Landevio.eBinder.Models
{
    public enum ObjectTypeEnum
    {
        Binder,
        Folder
    }

    public enum SignatureReason
    {
        Approval,
        Acknowledge,
        Review,
        Responsibility,
        Authorship,
    }

    public enum SignatureMethod
    {
        Any,
        Stamp,
        Addendum,
    }
    
}
