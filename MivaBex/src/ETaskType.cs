/*
 * Byte codes for task kinds; Unknown is zero and so the enum default.
 */
namespace MivaBex
{
    public enum ETaskType : byte
    {
        Unknown = 0,
        RunSynchronizationItem = 1,
        GetSynchronizationStatus = 2,
        GetServiceStatus=3
    }
}
