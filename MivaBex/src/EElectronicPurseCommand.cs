/*
 * Byte codes for electronic purse requests; the two check codes share the high nibble of their
 * reply groups.
 */
namespace MivaBex
{
    public enum EElectronicPurseCommand : byte
    {
        CheckAccount = 0x01,
        CheckPassword = 0x10,
        CheckFingerPrint = 0x20
    };
}
