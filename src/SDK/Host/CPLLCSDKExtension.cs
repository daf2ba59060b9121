using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Expection;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Scripting;
using Debug = Crestron.SimplSharp.CrestronConsole;
namespace SOLNOTEC.SDK.Host
{
    /// <summary>
    /// Base for extensions: sets up logging, the debug switch and the licence before any subclass
    /// code runs, and forwards licence and debug changes to overridable hooks.
    /// </summary>
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        #region Private members
        private SOLNOTEC.License.LicenseKey _license;
        private SOLNOTECDebugSwitch _debugSwitch;
        private bool _isLicenseManager;
        private bool _useNativePools;
        private SOLNOTECPolling _polling;
        #endregion
        #region Constructors
        /// <summary>
        /// Basic setup of the extension. The settings passed in and this information is needed in the overridden class.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="settings"></param>
        /// <param name="module"></param>
        protected CPLLCSDKExtension(
            DriverControllerCreationArgs args,
            DriverImplementationResources resources,
            SOLNOTECBaseDevice device,
            CPLLCSDKDeviceSettings settings,
            string module)
            : base(args, resources, "V(ObjectiveC)")
        {
            // Registered before the try block, so polling is tied to this instance even if
            // construction later throws; Dispose releases it.
            SOLNOTECPolling.ambient = this;
            try
            {
                Entity = this;
                Base = this;
                this.Device = device;
                Settings = settings;
                _module = module;
                // We need this before anything writes to the logger.
                setUseNativePools(nativePools(args));
                // This has to be done first so we know if we are testing or not.
                setDebugSwitch(new SOLNOTECDebugSwitch(System.Reflection.Assembly.GetExecutingAssembly(), module,
                    CPLLCIO.isTesting()));
                // Console output goes to the debug switch log, so the switch must already be set
                // on the line above.
                onConsole = toDebugLog;
                isTesting = getDebugSwitch().isOn;
                Settings.isTesting = isTesting;
                if (!Settings.hasUi)
                    removePropertiesUI();
                onConsole?.Invoke($"Device Testing is {isTesting}");
                // The licence is set up before debugging, so debug wiring does not affect the
                // licence state read here.
                establishLicense();
                // Now update based on testing
                establishDebugging();
            }
            catch (Exception e)
            {
                // Construction errors are reported and not rethrown, so the object can exist with
                // fields left unset.
                onException("Construct", e);
            }
        }
        #endregion
        #region Accessors
        internal SOLNOTEC.License.LicenseKey getLicense()
        {
        	return this._license;
        }

        internal void setLicense(SOLNOTEC.License.LicenseKey value)
        {
        	this._license = value;
        	return;
        }

        internal SOLNOTECDebugSwitch getDebugSwitch()
        {
        	return this._debugSwitch;
        }

        internal void setDebugSwitch(SOLNOTECDebugSwitch value)
        {
        	this._debugSwitch = value;
        	return;
        }

        internal SOLNOTECLogger getLogger()
        {
        	return this.getDebugSwitch().Logger;
        }

        public bool isLicenseManager
        {
            get
            {
                return this._isLicenseManager;
            }
        }

        private void setLicenseManager(bool value)
        {
        	this._isLicenseManager = value;
        	return;
        }

        public bool useNativePools
        {
            get
            {
                return this._useNativePools;
            }
        }

        private void setUseNativePools(bool value)
        {
        	this._useNativePools = value;
        	return;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Order matters: licence, debug switch and polling are released before the base, which may
        /// still log while it disposes.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("Dispose");
            getLicense()?.Dispose();
            getDebugSwitch()?.Dispose();
            _polling?.Dispose();
            SOLNOTECPolling.release(this);
            base.Dispose();
        }
        /// <summary>
        /// Start/Continue trying to perform some action when connectivity is restored.
        /// </summary>
        /// <param name="link"></param>
        protected void linkAgain(Action link)
        {
            onConsole?.Invoke("linkAgain");
            // If already trying, don't start a new one, allow it to try again - which may be new instructions.
            if (_polling == null)
            {
                _polling = new SOLNOTECPolling()
                {
                    scope = this,
                    onException = onException,
                    backoffMaximum = 900,
                    onTimedout = link
                };
                _polling.Start(60);
            }

            _polling.onTimedout = link;
            _polling.Failed();
        }
        /// <summary>
        /// We back off until we are connectivity again.
        /// </summary>
        protected void linkDone()
        {
            onConsole?.Invoke("linkDone");
            // Disposing and clearing means the next linkAgain starts again from the first
            // interval.
            _polling?.Dispose();
            _polling = null;
        }
        /// <summary>
        /// Establish debugging.
        /// </summary>
        protected void establishDebugging()
        {
            onConsole?.Invoke("establishDebugging");
            getDebugSwitch().onException = onException;
            // Console echo only happens while testing; otherwise messages go only to the log.
            getDebugSwitch().onConsole = isTesting ? toConsole : default;
            getDebugSwitch().onChanged = debugSwitchChanged;
            getDebugSwitch().Start();
        }
        /// <summary>
        /// Debugging has changed, update any device wanting this.
        /// </summary>
        /// <param name="b"></param>
        private void debugSwitchChanged(bool b)
        {
            // Settings keeps its own copy of the testing flag, so both must be updated together.
            isTesting = b;
            Settings.isTesting = b;
            getDebugSwitch().onConsole = b ? toConsole : null;
            onConsole?.Invoke($"{b} Debug being updated, is TCPDevice {nd != null}");
            if (nd != null)
            {
                nd.onConsole = b ? toConsole : null;
            }

            // This tells the child, in case any other changes need to happen like sending the string to
            // the protocol.
            debuggingChanged(b);
        }
        /// <summary>
        /// Tell the child the debugging state has changed and they might want to act on that.
        /// </summary>
        /// <param name="on"></param>
        public virtual void debuggingChanged(bool on)
        {
        }
        /// <summary>
        /// Establish the license.
        /// </summary>
        protected void establishLicense()
        {
            var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // The licence manager assembly never needs a licence of its own and is treated as
            // licensed at once.
            setLicenseManager(assemblyName == "SOLNOTEC.License.Manager");
            onConsole?.Invoke($"assemblyName is {assemblyName} : isLicenseManager {isLicenseManager}");
            if (isLicenseManager)
            {
                isLicensed = true;
                return;
            }

            // The key is created with 7200 and given its ID and bundle before isLicensed is read.
            setLicense(new LicenseKey(System.Reflection.Assembly.GetExecutingAssembly(), 7200));
            getLicense().setID(Settings.licenseKey);
            getLicense().setBundle(Settings.licenseBundle);
            isLicensed = getLicense().isLicensed;
            // The callback is attached last, so the initial state set above does not also fire
            // licenseUpdated.
            getLicense().onLicensed = licenseUpdated;
        }
        /// <summary>
        /// This is the end of initialization.
        /// </summary>
        /// <param name="reset"></param>
        public override void onEnd(bool reset = false)
        {
            onConsole?.Invoke($"onEnd {reset} : isLicensed {isLicensed}");
            base.onEnd(reset);
            // The expiry hook runs only after base initialization has finished, so the subclass
            // can react with a complete setup.
            if (!isLicensed)
            {
                onLicenseExpired();
            }
        }
        /// <summary>
        /// This is the function that sets up and manages the configurations.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="stepId"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"ApplyConfigurationItems {action} : {stepId}");
            // This must not be passed along, it always means initializing is changing.
            if (stepId == kInitializing)
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);
            // If our properties change, we need to update.
            if (eDict.Count == 0 && Attributes.ContainsKey(kNativePool))
            {
                setNativePools(nd.getBool(kNativePool));
            }

            if (eDict.Count == 0 && !isLicenseManager)
            {
                bool fLicenseKey = Attributes.ContainsKey(kLicenseKey);
                // Changed counts only when the key attribute is present, so a missing attribute
                // never reads Attributes[kLicenseKey].
                bool cLicenseKey = fLicenseKey && Attributes[kLicenseKey].Changed;
                if (cLicenseKey)
                {
                    _licenseKey = nd.getString(kLicenseKey);
                }

                getLicense().applyKey(fLicenseKey, cLicenseKey, _licenseKey);
            }

            onConsole?.Invoke("ApplyConfigurationItems DONE");
            return handleApplyConfigurationItemsReturn();
        }
        /// <summary>
        /// Establish the ApplyConfigurationItems method.
        /// </summary>
        protected override void establishConfiguration(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            onConsole?.Invoke("establishConfiguration");
            // No third party without logging any more.
            CPLLCIO.fillIn(nd.Args.Definition.Items);
            ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func);
            nd.ConfigurationController = ConfigurationController;
        }
        /// <summary>
        /// returns true if we can and should use native pools.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool nativePools(DriverControllerCreationArgs args)
        {
            try
            {
                string d = args?.DriverDataDirectoryPath;
                if (string.IsNullOrEmpty(d))
                {
                    return false;
                }

                if (!System.IO.File.Exists(System.IO.Path.Combine(d, CPLLCSDKDeviceSettings.kUseNativePoolsFile)))
                {
                    return false;
                }

                // Needs host version 4.14 or later; below that the flag file is ignored.
                return SOLNOTECHomeVersion.atLeast(4, 14);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Flag in the data directory the use or not of native pools.
        /// </summary>
        /// <param name="b"></param>
        private void setNativePools(bool b)
        {
            onConsole?.Invoke($"setNativePools {b} : {useNativePools}");
            try
            {
                string d = this.Args?.DriverDataDirectoryPath;
                if (string.IsNullOrEmpty(d))
                {
                    return;
                }

                string path = System.IO.Path.Combine(d, CPLLCSDKDeviceSettings.kUseNativePoolsFile);
                bool exists = System.IO.File.Exists(path);
                // The file's presence is the flag; its contents are not read here.
                if (b && (!exists))
                {
                    SOLNOTECFile.WriteAtomic(d, CPLLCSDKDeviceSettings.kUseNativePoolsFile,
                        CPLLCSDKDeviceSettings.kUseNativePoolsOff);
                }

                // The non-short-circuit & still gives the right result here because both operands
                // are plain bools.
                if ((!b) & exists)
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception e)
            {
                onException("setNativePools", e);
            }
        }
        /// <summary>
        /// Let the child know they should invalidate any IP address that's null or empty.
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole?.Invoke("invalidIPAddress");
            CPLLCIO.invalidIPAddress(eDict, nd);
        }
        
        /// <summary>
        /// Let the child know they should invalidate any username or password that's null or empty.
        /// </summary>
        protected void invalidUsernamePassword()
        {
            onConsole?.Invoke("invalidUsernamePassword");
            CPLLCIO.invalidUsernamePassword(eDict, nd);
        }
        /// <summary>
        /// Allow the child to invalidate any token.
        /// </summary>
        protected void invalidToken()
        {
            onConsole?.Invoke("invalidToken");
            CPLLCIO.invalidToken(eDict, nd);
        }
        /// <summary>
        /// Allow the child to invalidate any URL that's null or empty.
        /// </summary>
        protected void invalidURL()
        {
            onConsole?.Invoke("invalidURL");
            CPLLCIO.invalidURL(eDict, nd);
        }
        /// <summary>
        /// Forward console messages to the debugger.
        /// </summary>
        /// <param name="message"></param>
        private void toDebugLog(string message)
        {
            getDebugSwitch().Log(message);
        }
        /// <summary>
        /// This is the callback for when the license state changes.
        /// </summary>
        private void licenseUpdated()
        {
            onConsole?.Invoke($"licenseStateChanged {getLicense().isLicensed} : {isLicensed}");
            // No change, nothing to update.
            if (isLicensed == getLicense().isLicensed)
            {
                return;
            }

            isLicensed = getLicense().isLicensed;
            if (isLicensed)
            {
                onIsLicensed();
            }
            else
            {
                onLicenseExpired();
            }

            licenseStateChanged(isLicensed);
        }
        #endregion
    }
}
