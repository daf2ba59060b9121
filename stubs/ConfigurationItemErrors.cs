// Stand-in for the controller's driver SDK: the entry errors a driver returns for configuration values.
using System.Collections.Generic;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    /// <summary>
    /// The error of each configuration item, by key.
    /// </summary>
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors)
        {
        }
    }
}
