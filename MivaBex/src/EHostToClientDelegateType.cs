/*
 * Int-sized codes, unlike the byte enums beside it; CommandResponse is zero and so the default.
 */
namespace MivaBex
{
    public enum EHostToClientDelegateType : int
    {
        CommandResponse = 0,
        ServiceStatus= 1
    }
}
