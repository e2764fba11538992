namespace PADeviceClient
{
    /// <summary>
    /// A device packet; only its command kind is used here.
    /// </summary>
    public class CCalviTroPacket
    {
        /// <summary>
        /// Commands a packet carries; zero means no command was set.
        /// </summary>
        public enum CalviTroCommand : byte
        {
            NotSpecified = 0x00
        }
    }
}
