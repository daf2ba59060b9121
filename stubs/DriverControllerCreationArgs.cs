// Stand-in for the controller's driver SDK: what the host hands a driver when it creates it.
using System.Collections.Generic;

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
        /// <summary>
        /// The directory the host keeps for this driver's own files.
        /// </summary>
        public string DriverDataDirectoryPath { get; set; }
        public DriverDefinition Definition { get; set; } = new DriverDefinition();
    }

    public class DriverDefinition
    {
        /// <summary>
        /// The keys of the configuration items the host offers for the driver.
        /// </summary>
        public List<string> Items { get; } = new List<string>();
    }

    /// <summary>
    /// The host's resources for a driver; the stand-in has none to give.
    /// </summary>
    public class DriverImplementationResources
    {
    }
}
