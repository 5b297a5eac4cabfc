/*
 * Lists outcomes of validating a new print job name: OK or the reason it was rejected.
 */
namespace eBinderPrinterV3.Enums
{
    internal enum RenamePrintJobValidation
    {
        OK,
        ErrorNewNameNotSet,
        ErrorDocWithSameNameExists,
        ErrorPathTooLong,
        ErrorInvalidCharacter
    }
}
