/*
 * Byte codes for task outcomes; Done is zero, so a default value reads as Done, not Pending.
 */
namespace MivaBex
{
    public enum ETaskState : byte
    {
        Done = 0,
        Failed = 1,
        Timeout =2,
        Pending = 3
    }
}
