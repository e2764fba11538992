/*
 * Byte codes for ways of choosing a target; All is zero and so the default.
 */
namespace MivaBex
{
    public enum ETargetType : byte
    {
        All = 0,
        DeviceType = 1,
        StaticID = 2,
        DeviceName = 3
    }
}
