/*
 * Declares a callback signature that takes one CommunicationsInfo value and returns nothing.
 */
namespace MivaBex
{
    public delegate void CommunicationsInfoDelegate(CommunicationsInfo info);
}
