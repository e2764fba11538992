/*
 * Exercises MivaBex helpers through xUnit facts: the conversion of Windows text into shaped,
 * reversed DOS codes, the entry-code mapping, the wait order of the sync event array, and the
 * remoting service in both directions. The remoting facts share one static TCP channel that
 * PublishService registers on first use and reuses after that. Each service is marshaled under its
 * own random URI, so facts never collide on names. Client calls reach the host object through a
 * transparent proxy, and host-to-client messages go out through delegates registered on the host.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using MivaBex;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each fact builds its own objects; only the TCP channel field is shared between facts.
    /// </summary>
    public class MivaBexTests
    {
        #region CMessageConvert
        [Fact]
        public void ConvertWinMessageToDosMessage_KeepsLatinAndDigitsInOrder()
        {
            CMessageConvert oConvert = new CMessageConvert();
            // Latin letters and digits are not reversed, so a left-to-right run comes back
            // unchanged.
            Assert.Equal("12ab", oConvert.ConvertWinMessageToDosMessage("12ab"));
            // A one-letter word at the end is written too.
            Assert.Equal("12 A", oConvert.ConvertWinMessageToDosMessage("12 A"));
            // A message of digits alone, however long, comes back as it is.
            string sDigits = new string('7', 65);
            Assert.Equal(sDigits, oConvert.ConvertWinMessageToDosMessage(sDigits));
            // Empty input gives an empty string, not null.
            Assert.Equal("", oConvert.ConvertWinMessageToDosMessage(""));
        }

        [Fact]
        public void ConvertWinMessageToDosMessage_ShapesAndReversesPersianWord()
        {
            CMessageConvert oConvert = new CMessageConvert();
            // Two beh letters: the first takes its first form, the last its final form (146), and
            // the run is written right to left.
            string sResult = oConvert.ConvertWinMessageToDosMessage("\u0628\u0628");
            // Read left to right, the output is 146 and then 147: reversal puts the final form of
            // the second beh ahead of the first form of the first beh.
            Assert.Equal(new char[] { (char)146, (char)147 }, sResult.ToCharArray());
            // Lam followed by alef merges into the one code 242.
            Assert.Equal(new char[] { (char)242 }, oConvert.ConvertWinMessageToDosMessage("\u0644\u0627").ToCharArray());
            // A one-letter word at the end keeps its letter, in its final form.
            Assert.Equal("Gate " + (char)146, oConvert.ConvertWinMessageToDosMessage("Gate \u0628"));
            // Alef does not join the letter after it, so that beh takes its first form (147).
            Assert.Equal(new char[] { (char)147, (char)145, (char)147 }, oConvert.ConvertWinMessageToDosMessage("\u0628\u0627\u0628").ToCharArray());
        }
        #endregion

        #region CVirtualDeviceEntryCodeMapping
        [Fact]
        public void MapEntryCode_MapsEnabledCodesAndPassesOthers()
        {
            CVirtualDeviceEntryCodeMapping oMapping = new CVirtualDeviceEntryCodeMapping();
            // Code 1 maps to 226 by default, while 0, 5 and 25 come back unchanged because no
            // enabled entry matches them.
            Assert.Equal(226, oMapping.MapEntryCode(1));
            Assert.Equal(0, oMapping.MapEntryCode(0));
            Assert.Equal(5, oMapping.MapEntryCode(5));
            Assert.Equal(25, oMapping.MapEntryCode(25));
            // The first enabled match in the fixed order wins.
            oMapping.byOut = 1;
            // Giving byOut the value 1 does not change the result for code 1.
            Assert.Equal(226, oMapping.MapEntryCode(1));
        }
        #endregion

        #region CSyncEvents
        [Fact]
        public void SyncEvents_ExitWinsAndStateChangeIsNotWaitedOn()
        {
            CSyncEvents oEvents = new CSyncEvents();
            oEvents.CurrentStateChangedEvent.Set();
            // WaitAny times out although CurrentStateChangedEvent is set, so that event is not one
            // of the handles in EventArray.
            Assert.Equal(WaitHandle.WaitTimeout, WaitHandle.WaitAny(oEvents.EventArray, 50));

            oEvents.ServiceResumedEvent.Set();
            oEvents.ExitThreadEvent.Set();
            // WaitAny returns the lowest signalled index, so ExitThreadEvent is reported first at
            // index 0, ahead of ServiceResumedEvent at index 2.
            Assert.Equal(0, WaitHandle.WaitAny(oEvents.EventArray, 50));
            // The second wait no longer sees index 0 and the third sees nothing, so each
            // successful wait resets the event it returned.
            Assert.Equal(2, WaitHandle.WaitAny(oEvents.EventArray, 50));
            Assert.Equal(WaitHandle.WaitTimeout, WaitHandle.WaitAny(oEvents.EventArray, 50));
        }
        #endregion

        #region CClientServerRemoteService and CallbackSink
        /// <summary>
        /// Created and registered on the first call to PublishService and then kept for the rest of
        /// the run.
        /// </summary>
        private static TcpChannel chnChannel;

        /// <summary>
        /// Marshals the host under a fresh URI and returns the full tcp URL a client can use to
        /// reach it.
        /// </summary>
        private static string PublishService(CClientServerRemoteService oService)
        {
            if (chnChannel == null)
            {
                BinaryServerFormatterSinkProvider oServerProvider = new BinaryServerFormatterSinkProvider();
                // Full filtering lets the server deserialize the delegate argument of
                // RegisterHostToClient, which the default Low level rejects.
                oServerProvider.TypeFilterLevel = TypeFilterLevel.Full;
                IDictionary dicProperties = new Hashtable();
                // Port 0 lets the system pick a free port, which GetUrlsForUri reports later.
                dicProperties["port"] = 0;
                dicProperties["bindTo"] = "127.0.0.1";
                // machineName makes the returned URLs name the loopback address that bindTo
                // listens on.
                dicProperties["machineName"] = "127.0.0.1";
                chnChannel = new TcpChannel(dicProperties, new BinaryClientFormatterSinkProvider(), oServerProvider);
                ChannelServices.RegisterChannel(chnChannel, false);
            }
            string sUri = "Service" + Guid.NewGuid().ToString("N");
            RemotingServices.Marshal(oService, sUri);
            // With a single bound address, the first URL is the one to use.
            return chnChannel.GetUrlsForUri(sUri)[0];
        }

        [Fact]
        public void RemoteService_ClientRequestReachesHostAndHostReachesCallback()
        {
            CClientServerRemoteService oHost = new CClientServerRemoteService();
            string sReceived = null;
            byte[] byReceived = null;
            oHost.RunSynchronizationItemEvent += delegate(string sName, byte[] byData) { sReceived = sName; byReceived = byData; };
            string sUrl = PublishService(oHost);

            // GetObject only builds the proxy; the call below is the first trip over TCP.
            CClientServerRemoteService oClient = (CClientServerRemoteService)Activator.GetObject(typeof(CClientServerRemoteService), sUrl);
            Assert.True(RemotingServices.IsTransparentProxy(oClient));
            oClient.RunSynchronizationItem("Sync1", new byte[] { 1, 2 });
            // The host's handler ran before the remote call returned, so the captured values are
            // already set.
            Assert.Equal("Sync1", sReceived);
            Assert.Equal(new byte[] { 1, 2 }, byReceived);

            CallbackSink oSink = new CallbackSink();
            CommunicationsInfo oInfo = null;
            oSink.CommandResponseEvent += delegate(CommunicationsInfo info) { oInfo = info; };
            // The sink's method is registered through the proxy, so the host holds a delegate that
            // calls back across the channel.
            oClient.RegisterHostToClient(new CommunicationsInfoDelegate(oSink.CommandResponse), EHostToClientDelegateType.CommandResponse);

            // A two-element message of task type and then state arrives as those two fields of
            // CommunicationsInfo.
            oHost.RaiseHostToClient(new object[] { ETaskType.RunSynchronizationItem, ETaskState.Done }, EHostToClientDelegateType.CommandResponse);
            Assert.Equal(ETaskType.RunSynchronizationItem, oInfo.TaskType);
            Assert.Equal(ETaskState.Done, oInfo.TaskState);

            // A message of another length is answered with the zero task type, still pending.
            oHost.RaiseHostToClient(new object[] { 1 }, EHostToClientDelegateType.CommandResponse);
            Assert.Equal(ETaskType.Unknown, oInfo.TaskType);
            Assert.Equal(ETaskState.Pending, oInfo.TaskState);
        }

        [Fact]
        public void RaiseHostToClient_DropsACallbackThatFails()
        {
            CClientServerRemoteService oHost = new CClientServerRemoteService();
            int nCalls = 0;
            // Registered on the host directly, without a proxy.
            oHost.RegisterHostToClient(delegate(CommunicationsInfo info) { nCalls++; }, EHostToClientDelegateType.ServiceStatus);

            oHost.RaiseHostToClient(new object[] { 7 }, EHostToClientDelegateType.ServiceStatus);
            // A mis-typed message throws inside the loop, so the entry is removed.
            oHost.RaiseHostToClient(new object[] { "x" }, EHostToClientDelegateType.ServiceStatus);
            oHost.RaiseHostToClient(new object[] { 7 }, EHostToClientDelegateType.ServiceStatus);
            // Only the first raise reaches the delegate: the second throws and removes it, so the
            // third finds no entry.
            Assert.Equal(1, nCalls);
        }
        #endregion
    }
}
