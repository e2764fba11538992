using System;
using System.Collections;

namespace PADeviceClient
{
    /// <summary>
    /// The list that the property files, the time table, the schedule tasks and the import rows
    /// are kept in. Items are of the caller's own types.
    /// </summary>
    [Serializable]
    public class CARRAYLIST : ArrayList
    {
        public CARRAYLIST()
        {
        }
    }
}
