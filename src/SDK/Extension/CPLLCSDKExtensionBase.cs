using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Scripting;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Expection;
using Debug = Crestron.SimplSharp.CrestronConsole;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A configured value of an extension, and whether the last apply changed it.
    /// </summary>
    public class CPLLCSDKAttribute
    {
        public DriverEntityValue? Value;
        public bool Changed;
    }

    /// <summary>
    /// What every extension shares with the host: its attributes and their configuration, its
    /// properties, actions and events, and the hooks its subclasses override.
    /// </summary>
    public abstract class CPLLCSDKExtensionBase : DriverEntity, ICPLLCOwner
    {
        #region Constants
        /// <summary>
        /// The configuration step the host applies while it sets the extension up.
        /// </summary>
        public const string kInitializing = "Initializing";
        public const string kLicenseKey = "LicenseKey";
        public const string kNativePool = "NativePools";
        public const string kUiDefinition = "UiDefinition";
        #endregion
        #region Public members
        public Action<string> onConsole;
        public bool isTesting;
        public bool isLicensed;
        public bool isInitialized;
        /// <summary>
        /// True from construction until onEnd.
        /// </summary>
        public bool initializing = true;
        public SOLNOTECBaseDevice Device;
        public CPLLCSDKDeviceSettings Settings;
        #endregion
        #region Protected members
        protected string _module;
        protected string _licenseKey;
        protected bool _hasError;
        /// <summary>
        /// The entry errors of the configuration being applied, by key.
        /// </summary>
        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();
        #endregion
        #region Constructors
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string language)
            : base(args)
        {
            nd = new CPLLCSDKNativeDevice(args, Attributes);
        }
        #endregion
        #region Accessors
        public DriverEntity Entity { get; protected set; }
        public CPLLCSDKExtensionBase Base { get; protected set; }
        public CPLLCSDKNativeDevice nd { get; }
        public bool isEnabled { get; set; }
        public Dictionary<string, CPLLCSDKAttribute> Attributes { get; } = new Dictionary<string, CPLLCSDKAttribute>();
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public Dictionary<string, SOLNOTECEvent> Events { get; } = new Dictionary<string, SOLNOTECEvent>();
        #endregion
        #region Methods
        public void toConsole(string message)
        {
            Debug.PrintLine($"{_module}: {message}");
        }
        /// <summary>
        /// Reports the exception; the extension then has an error.
        /// </summary>
        public void onException(string where, Exception e)
        {
            _hasError = true;
            (onConsole ?? toConsole)(SOLNOTECExceptionReport.Describe(where, e));
        }
        /// <summary>
        /// The panel's definition of the extension.
        /// </summary>
        public void establishPropertiesUI()
        {
            if (Settings.hasUi)
            {
                establishProperty(kUiDefinition);
            }
        }
        public void removePropertiesUI()
        {
            Properties.Remove(kUiDefinition);
        }
        /// <summary>
        /// The tile's texts.
        /// </summary>
        public void establishPropertiesMain()
        {
            establishProperty("ClickMe");
            establishProperty("EdgeText");
            establishProperty("PageTitle");
        }
        private void establishProperty(string key)
        {
            Properties[key] = new SOLNOTECProperty<string>(this, key, string.Empty);
        }
        /// <summary>
        /// Declares the shared attributes: the licence key and native pools.
        /// </summary>
        protected void beginExtension(bool licenseKey, bool nativePool)
        {
            onConsole?.Invoke($"beginExtension {licenseKey} {nativePool}");
            if (licenseKey)
            {
                Attributes[kLicenseKey] = new CPLLCSDKAttribute();
            }

            if (nativePool)
            {
                Attributes[kNativePool] = new CPLLCSDKAttribute();
            }
        }
        /// <summary>
        /// The attributes are declared: the host applies their values through func.
        /// </summary>
        protected void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            onConsole?.Invoke("endExtension");
            establishConfiguration(func);
        }
        protected abstract void establishConfiguration(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        /// <summary>
        /// Records the values into the attributes, marking those they change; a value of no
        /// attribute is an entry error.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();
            foreach (CPLLCSDKAttribute attribute in Attributes.Values)
            {
                attribute.Changed = false;
            }

            foreach (KeyValuePair<string, DriverEntityValue?> item in values)
            {
                if (!Attributes.TryGetValue(item.Key, out CPLLCSDKAttribute attribute))
                {
                    eDict[item.Key] = "Unknown configuration item";
                    continue;
                }

                attribute.Changed = !Equals(attribute.Value, item.Value);
                attribute.Value = item.Value;
            }

            return handleApplyConfigurationItemsReturn();
        }
        /// <summary>
        /// The entry errors; null when there are none.
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }
        /// <summary>
        /// Initialization ends, and onInitialize starts the extension's work.
        /// </summary>
        public virtual void onEnd(bool reset = false)
        {
            initializing = false;
            onInitialize();
        }
        public virtual void onInitialize()
        {
        }
        public virtual void updateUiDefinition()
        {
        }
        public virtual void disableUIDefinition(string message = "", bool click = false, bool tile = true)
        {
        }
        public void onIsLicensed()
        {
            updateUiDefinition();
        }
        public void onLicenseExpired()
        {
            disableUIDefinition("Not licensed");
        }
        /// <summary>
        /// Tells the child the licence state has changed.
        /// </summary>
        public virtual void licenseStateChanged(bool licensed)
        {
        }
        #endregion
    }
}
