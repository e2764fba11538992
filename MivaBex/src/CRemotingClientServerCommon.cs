/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
using PADeviceClient;

namespace MivaBex
{
    public class CRemotingClientServerCommon
    {
        public CRemotingClientServerCommon(){}
    }
}
