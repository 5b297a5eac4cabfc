/*
 * Lists print queue actions: rename, marking or unmarking as PHI, and removal, after an Actions
 * entry.
 */
namespace eBinderPrinterV3.Enums
{
    internal enum PrintQueueAction
    {
        Actions,
        Rename,
        MarkAsPHI,
        UnmarkAsPHI,
        Remove
    }
}
