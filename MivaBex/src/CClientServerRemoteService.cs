/*
 * Acts as the remoting endpoint between a host and its clients in both directions. Requests
 * arriving through RunSynchronizationItem, GetSynchronizationStatus and GetServiceStatus are
 * passed to whatever handlers are attached to the matching event. Replies go the other way. A
 * client registers one callback per EHostToClientDelegateType with RegisterHostToClient.
 * RaiseHostToClient later wraps an object[] message in a CommunicationsInfo and calls the
 * callbacks of that type. Both methods share the registration list, guarded by a lock on this
 * instance.
 */
using System;
using System.Runtime.CompilerServices;

namespace MivaBex
{
    public class CClientServerRemoteService :  MarshalByRefObject
    {
        public delegate void RunSynchronizationItemEventDelegate(string sSynchronizationName,byte[] byData);
        public delegate void GetSynchronizationStatusEventDelegate(string sSynchronizationName);
        public delegate void GetServiceStatusEventDelegate();
        /// <summary>
        /// Pairs a client callback with the kind of message it should receive; both are fixed at
        /// construction.
        /// </summary>
        private class ClientWrap
        {
            private CommunicationsInfoDelegate   _HostToClient;
            private EHostToClientDelegateType                  _DelegateType;
            public ClientWrap(CommunicationsInfoDelegate HostToClient,EHostToClientDelegateType DelegateType)
            {
                _HostToClient = HostToClient;
                _DelegateType = DelegateType;
            }
            public CommunicationsInfoDelegate HostToClient
            {get{return _HostToClient;}}
            public EHostToClientDelegateType DelegateType
            {get{return _DelegateType;}}
        }
        /// <summary>
        /// Backing multicast delegates for the three request events; each stays null until a
        /// handler is added and returns to null when the last one is removed.
        /// </summary>
        private RunSynchronizationItemEventDelegate     RunSynchronizationItemEventPrivate = null;
        private GetSynchronizationStatusEventDelegate   GetSynchronizationStatusEventPrivate = null;
        private GetServiceStatusEventDelegate           GetServiceStatusEventPrivate = null;
        /// <summary>
        /// Held and returned as is by ClientToHost, without the instance lock the other members
        /// use.
        /// </summary>
        private CommunicationsInfoDelegate              _ClientToHost = null;
        /// <summary>
        /// Registered callbacks, changed only under the lock on this instance: directly in
        /// RaiseHostToClient and through the Synchronized RegisterHostToClient.
        /// </summary>
        private System.Collections.Generic.List <CClientServerRemoteService.ClientWrap> _list = new System.Collections.Generic.List<CClientServerRemoteService.ClientWrap>();

        public CClientServerRemoteService()
        {
        }
        ~CClientServerRemoteService()
        {
        }
        /// <summary>
        /// A null lease means remoting never times this object out, so clients can keep their proxy
        /// indefinitely.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        /// <summary>
        /// Add and remove lock on this instance. With no handler attached, the matching request
        /// method does nothing; a request calls the handlers attached when it starts.
        /// </summary>
        public event CClientServerRemoteService.RunSynchronizationItemEventDelegate RunSynchronizationItemEvent
        {[MethodImpl(MethodImplOptions.Synchronized)]add{RunSynchronizationItemEventPrivate += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{RunSynchronizationItemEventPrivate -= value;}}
        //ON REMOTE PC (via Remoting) 
        public void RunSynchronizationItem(string sSynchronizationName, byte[] byData)
        {RunSynchronizationItemEventDelegate dgHandler = RunSynchronizationItemEventPrivate; if(dgHandler != null)dgHandler(sSynchronizationName, byData);}
        
        public event CClientServerRemoteService.GetSynchronizationStatusEventDelegate GetSynchronizationStatusEvent
        {[MethodImpl(MethodImplOptions.Synchronized)]add{GetSynchronizationStatusEventPrivate += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{GetSynchronizationStatusEventPrivate -= value;}}
        //ON REMOTE PC (via Remoting) 
        public void GetSynchronizationStatus(string sSynchronizationName)
        {GetSynchronizationStatusEventDelegate dgHandler = GetSynchronizationStatusEventPrivate; if (dgHandler != null)dgHandler(sSynchronizationName);}
        
        public event CClientServerRemoteService.GetServiceStatusEventDelegate GetServiceStatusEvent
        {[MethodImpl(MethodImplOptions.Synchronized)]add{GetServiceStatusEventPrivate += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{GetServiceStatusEventPrivate -= value;}}
        //ON REMOTE PC (via Remoting) 
        public void GetServiceStatus()
        {GetServiceStatusEventDelegate dgHandler = GetServiceStatusEventPrivate; if (dgHandler != null)dgHandler();}


        /// <summary>
        /// Each matching entry receives one CommunicationsInfo per delegate in its invocation list.
        /// For CommandResponse, a two-element Message carries task type and state, and a
        /// three-element one adds CDataCenterData. Any other length sends Unknown/Pending. For
        /// ServiceStatus, Message[0] must be an int.
        /// </summary>
        public void RaiseHostToClient(object[] Message,EHostToClientDelegateType DelegateType)
        {
            // The entries are copied under the lock that registration takes, this instance, and the
            // callbacks run outside it, so a client may register from its callback.
            CClientServerRemoteService.ClientWrap[] arClients;
            lock (this)
            {
                arClients = _list.ToArray();
            }
            // Walks the snapshot from the end, so the most recently registered entries are called
            // first.
            for (int iIndex = arClients.Length - 1; iIndex >= 0; iIndex--)
        	{
                // Only entries of the requested type are notified; a ServiceStatus message never
                // reaches a CommandResponse callback.
                if (arClients[iIndex].DelegateType == DelegateType && arClients[iIndex].HostToClient != null)
                {
                    try
                    {
                        // If one target throws, the remaining targets of this entry are skipped,
                        // because the catch is outside this loop.
                        foreach (Delegate dgHandler in arClients[iIndex].HostToClient.GetInvocationList())
                        {
                            switch (arClients[iIndex].DelegateType)
                            {
                                case EHostToClientDelegateType.CommandResponse:
                                    // Message[0] and Message[1] are unboxed straight to ETaskType
                                    // and ETaskState; a value of an unrelated type makes the cast
                                    // throw, and the entry is dropped.
                                    if (Message.Length == 2)
                                        ((CommunicationsInfoDelegate)dgHandler).Invoke(new CommunicationsInfo((ETaskType)Message[0],(ETaskState)Message[1], DelegateType));
                                    else if (Message.Length == 3)
                                        ((CommunicationsInfoDelegate)dgHandler).Invoke(new CommunicationsInfo((ETaskType)Message[0], (ETaskState)Message[1], (CDataCenterData)Message[2], DelegateType));
                                    else
                                        ((CommunicationsInfoDelegate)dgHandler).Invoke(new CommunicationsInfo(ETaskType.Unknown, ETaskState.Pending, DelegateType));
                                    break;
                                // An empty Message or a non-int Message[0] throws here and removes
                                // the entry.
                                case EHostToClientDelegateType.ServiceStatus:
                                    ((CommunicationsInfoDelegate)dgHandler).Invoke(new CommunicationsInfo((int)Message[0],DelegateType));
                                    break;
                                // Thrown inside the try, so an entry of any other delegate type is
                                // removed rather than the exception reaching the caller.
                                default:
                                    throw new NotSupportedException();
                            }
                        }
                    }
                    catch
                    {
                        // Any exception from a callback or from unpacking Message removes the
                        // whole entry. A client whose callback fails, for instance through an
                        // unreachable proxy, is then not called again until it registers anew.
                        lock (this)
                        {
                            _list.Remove(arClients[iIndex]);
                        }
                    }
                }
	        }
        }
        public CommunicationsInfoDelegate ClientToHost
        {
            get
            {
                return _ClientToHost;
            }
            set
            {
                _ClientToHost = value;
            }
        }
        /// <summary>
        /// Synchronized locks on this instance, the same lock RaiseHostToClient takes around the
        /// list.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterHostToClient(CommunicationsInfoDelegate htc,EHostToClientDelegateType delegatetype)
        {
            // Replaces rather than adds: every earlier entry of this type with a callback is
            // removed, so registering a second client of a type disconnects the first. Counting
            // down keeps RemoveAt from shifting indices not yet visited.
            for (int i = _list.Count-1; i >= 0; i--)
            {
                if (_list[i].DelegateType == delegatetype && _list[i].HostToClient != null)
                {
                    _list.RemoveAt(i);
                }
            }
            _list.Add(new ClientWrap(htc, delegatetype));
        }


    }// end of class CClientServerRemoteService
}
