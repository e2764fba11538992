/*
 * Receives host messages on the client side and relays them to local subscribers. The host calls
 * ServiceStatus or CommandResponse, and each passes its CommunicationsInfo unchanged to the
 * handlers of the matching event, doing nothing when none is attached. Subscription takes the
 * instance lock, while each relay reads the delegate once before calling it.
 */
using System;
using System.Runtime.CompilerServices;

namespace MivaBex
{
    public class CallbackSink : MarshalByRefObject
    {
        private CommunicationsInfoDelegate ServiceStatusEventPrivate     = null;
        private CommunicationsInfoDelegate CommandResponseEventPrivate   = null;
        public CallbackSink()
        {
        }
        ~CallbackSink()
        {
        }
        /// <summary>
        /// A null lease keeps this sink alive for remote callers without renewal.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        public event CommunicationsInfoDelegate ServiceStatusEvent
        {[MethodImpl(MethodImplOptions.Synchronized)]add{ServiceStatusEventPrivate += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{ServiceStatusEventPrivate -= value;}}
        //ON CLIENT PC (via Remoting) 
        public void ServiceStatus(CommunicationsInfo info)
        {CommunicationsInfoDelegate dgHandler = ServiceStatusEventPrivate; if (dgHandler != null)dgHandler(info);}
        public event CommunicationsInfoDelegate CommandResponseEvent
        {[MethodImpl(MethodImplOptions.Synchronized)]add{CommandResponseEventPrivate += value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{CommandResponseEventPrivate -= value;}}
        //ON CLIENT PC (via Remoting) 
        public void CommandResponse(CommunicationsInfo info)
        {CommunicationsInfoDelegate dgHandler = CommandResponseEventPrivate; if (dgHandler != null)dgHandler(info);}
    }// end of class CallbackSink
}
