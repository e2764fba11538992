/*
 * Byte codes for scheduled task kinds; NotSpecified is zero, the enum default.
 */
namespace MivaBex
{
    public enum EScheduleTaskType : byte
    {
        NotSpecified = 0X00,
        ExportData = 0x01
    }
}
