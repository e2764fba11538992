/*
 * Byte codes for data kinds; NotSelected is zero and so is the enum default.
 */
namespace MivaBex
{
    public enum EDataType : byte
    {
        NotSelected = 0,
        InOutData = 1,
        ElectronicPurseData = 2
    }
}
