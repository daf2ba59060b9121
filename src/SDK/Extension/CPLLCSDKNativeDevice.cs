using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Scripting;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An extension's side of the host: its creation args, its configuration controller, and the
    /// values configured for its attributes.
    /// </summary>
    public class CPLLCSDKNativeDevice
    {
        #region Delegates
        public Action<string> onConsole;
        #endregion
        #region Private members
        private readonly Dictionary<string, CPLLCSDKAttribute> _attributes;
        #endregion
        #region Constructors
        public CPLLCSDKNativeDevice(DriverControllerCreationArgs args, Dictionary<string, CPLLCSDKAttribute> attributes)
        {
            Args = args;
            _attributes = attributes;
        }
        #endregion
        #region Accessors
        public DriverControllerCreationArgs Args { get; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// The configured value as a string; null when none is configured.
        /// </summary>
        public string getString(string key)
        {
            object v = value(key);
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The configured value as a bool; false when none is configured or it is not one.
        /// </summary>
        public bool getBool(string key)
        {
            object v = value(key);
            if (v is bool b)
            {
                return b;
            }

            return bool.TryParse(v as string, out bool parsed) && parsed;
        }
        private object value(string key)
        {
            onConsole?.Invoke("value " + key);
            return _attributes.TryGetValue(key, out CPLLCSDKAttribute a) ? a.Value?.Value : null;
        }
        #endregion
    }
}
