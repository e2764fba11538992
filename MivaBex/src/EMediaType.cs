/*
 * Byte codes for media kinds; NotSelected is zero and so is the enum default.
 */
namespace MivaBex
{
    public enum EMediaType : byte
    {
        NotSelected = 0,
        TextFile = 1
    }
}
