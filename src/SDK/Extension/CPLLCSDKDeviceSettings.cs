namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a driver or extension declares of itself: its licence, its UI and its prompts.
    /// </summary>
    public class CPLLCSDKDeviceSettings
    {
        #region Constants
        /// <summary>
        /// The flag file in the driver data directory that asks for native pools.
        /// </summary>
        public const string kUseNativePoolsFile = "UseNativePools";
        /// <summary>
        /// What the flag file holds; only its presence is read.
        /// </summary>
        public const string kUseNativePoolsOff = "# Native pools are used while this file exists.";
        #endregion
        #region Public members
        public bool isTesting;
        public bool hasUi = true;
        public bool isExtension, isDevice, hasEnableDisable, hasClick, hasTileOnly;
        public string licenseKey, licenseBundle, coverType, uiTitle, iconOpen, iconClose;
        public bool promptScreen, promptPin, promptClick, promptTileOnly, promptTransition, promptAuto, promptStop,
            promptFields, promptFeedback, promptIcons, promptPolling;
        public bool defClick, defFeedback, defHome, defRoom, defTileOnly;
        #endregion
    }
}
