namespace PADeviceClient
{
    /// <summary>
    /// Kinds of device; zero means no kind was set.
    /// </summary>
    public enum DeviceType : byte
    {
        NotSpecified = 0x00
    }
}
