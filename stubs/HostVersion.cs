// Stand-in for the controller's driver SDK: the host's version, a setting of the stand-in.
using System;

namespace Crestron.DeviceDrivers.SDK
{
    public static class HostVersion
    {
        /// <summary>
        /// The version the host reports; the stand-in reports 4.14 unless set otherwise.
        /// </summary>
        public static Version Current { get; set; } = new Version(4, 14);
    }
}
