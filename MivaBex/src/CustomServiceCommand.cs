/*
 * Names the byte codes of custom service commands, all placed at 0x80 or above.
 */
namespace MivaBex
{
    public enum CustomServiceCommand : byte
    {
        StartMonitoring = (byte)0x80,
        StopMonitoring = (byte)0x81,
        About = (byte)0x82,   
        /// <summary>
        /// No member uses 0x83, so a byte of that value casts to an unnamed value.
        /// </summary>
        RereadSynchronizationItems = (byte)0x84,
        RereadSynchronizationOptions = (byte)0x85,
        RereadConnectionString = (byte)0x86,
        RereadScheduleItems = (byte)0x87,
    }
}
