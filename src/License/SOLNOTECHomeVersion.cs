using Crestron.DeviceDrivers.SDK;
namespace SOLNOTEC.License
{
    public static class SOLNOTECHomeVersion
    {
        #region Methods
        /// <summary>
        /// True when the host's version is major.minor or later.
        /// </summary>
        public static bool atLeast(int major, int minor)
        {
            System.Version v = HostVersion.Current;
            return v.Major > major || (v.Major == major && v.Minor >= minor);
        }
        #endregion
    }
}
