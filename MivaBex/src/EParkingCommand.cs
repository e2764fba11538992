/*
 * Byte codes for parking requests, each a single distinct bit: 0x01, 0x02, 0x04, 0x10, 0x20.
 */
namespace MivaBex
{
    public enum EParkingCommand : byte
    {
        Login = 0x01,

        CarInput = 0x02,

        CarOutput = 0x04,

        CheckPassword = 0x10,

        CheckFingerPrint = 0x20
    };
}
