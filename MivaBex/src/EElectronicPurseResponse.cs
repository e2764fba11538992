/*
 * Byte codes for electronic purse replies, grouped by high nibble: 0x0_ account and card, 0x1_
 * password, 0x2_ fingerprint, 0x3_ limits and database, 0x4_ lock.
 */
namespace MivaBex
{
    public enum EElectronicPurseResponse : byte
    {
        /// <summary>
        /// Zero is also the enum default, so an unset reply reads as UnknownResponse.
        /// </summary>
        UnknownResponse = 0x00,
        AccountExist = 0x01,
        NoAccountExist = 0x02,
        CardIDExist = 0x03,
        CardIDNotFound = 0x04,
        CommandDoesNotSupported = 0x05,

        PasswordIsValid = 0x10,
        PasswordIsNotValid = 0x11,
        PasswordCheckingIsNeeded = 0x12,
        NoPasswordCheckingIsNeeded = 0x13,

        FingerPrintIsValid = 0x20,
        FingerPrintIsNotValid = 0x21,
        FingerPrintCheckingIsNeeded = 0x22,
        NoFingerPrintCheckingIsNeeded = 0x23,

        LimitationExceed = 0x30,
        UseBeforeStartDate = 0x31,
        UseAfterEndDate = 0x32,
        UseBeforeStartTime = 0x33,
        UseAfterEndTime = 0x34,

        CanNotUpdateDatabase = 0x35,

        AccountIsLocked = 0x40,
    }
}
