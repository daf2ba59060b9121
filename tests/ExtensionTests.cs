/*
 * Runs the Motion Buffer extension the way the host joins it. ObservedExtension applies
 * configuration through its controller, executes actions by key and reads property values from the
 * PropertyChangeTracker. It also counts the UI disables, licence changes and debug switches that
 * reach its overrides. Each test gets a fresh extension over its own temporary data directory,
 * which is deleted afterwards. The tests cover the start-up order, the power-on toggle, unlicensed
 * motion, the debug flag file and the native pool flag file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Scripting;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Logic.MotionBuffer;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// The Motion Buffer as the host joins it; the overrides only count what reaches them.
    /// </summary>
    public class ObservedExtension : Extension
    {
        public int disabled, licenseChanges;
        public List<bool> debugging = new List<bool>();
        public List<string> fired = new List<string>();

        public ObservedExtension(string directory)
            : base(new DriverControllerCreationArgs { DriverDataDirectoryPath = directory }, new DriverImplementationResources())
        {
            // Records each registered event the entity raises, in the order it fires.
            EventFired += fired.Add;
        }

        /// <summary>
        /// Wraps each item in a DriverEntityValue and applies them together as one step, returning
        /// the entry errors or null.
        /// </summary>
        public ConfigurationItemErrors apply(string step, params (string, object)[] items)
        {
            var values = new Dictionary<string, DriverEntityValue?>();
            foreach (var (key, value) in items)
            {
                values[key] = new DriverEntityValue(value);
            }

            return ConfigurationController.ApplyConfigurationItemValues(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, step, values);
        }

        /// <summary>
        /// Values is updated on every change, even while a batch holds back the report to the host.
        /// </summary>
        public object this[string property] => PropertyChangeTracker.Values[property];

        /// <summary>
        /// Fails the test when no action is registered under the key.
        /// </summary>
        public void run(string action) => Assert.True(ExecuteAction(action, new Dictionary<string, DriverEntityValue>()));

        public override void disableUIDefinition(string message = "", bool click = false, bool tile = true)
        {
            disabled++;
            // The disable is counted and the base behaviour still runs.
            base.disableUIDefinition(message, click, tile);
        }

        /// <summary>
        /// Only counted; the base behaviour does not run.
        /// </summary>
        public override void licenseStateChanged(bool licensed) => licenseChanges++;

        public override void debuggingChanged(bool on) => debugging.Add(on);
    }

    public class ExtensionTests : IDisposable
    {
        /// <summary>
        /// A directory per test keeps flag files, such as the native pool one, from carrying over
        /// to the next test.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ObservedExtension _extension;

        public ExtensionTests()
        {
            Directory.CreateDirectory(_directory);
            _extension = new ObservedExtension(_directory);
        }

        public void Dispose()
        {
            // The extension is disposed before its directory is deleted.
            _extension.Dispose();
            Directory.Delete(_directory, true);
        }

        [Fact]
        public void StartsThenConfiguresAndInitializes()
        {
            var e = _extension;
            // Three attributes exist before any configuration, and the test expects them in this
            // order.
            Assert.Equal(new[] { Extension.kLicenseKey, Extension.kNativePool, CPLLCSDKExtensionUIEnableDisable.kPowerOn }, e.Attributes.Keys);
            // The tracker keeps Values in a SortedDictionary, so the keys come back sorted.
            Assert.Equal(new[] { "ClickMe", "EdgeText", "PageTitle", "PwrOn", "UiDefinition" }, e.PropertyChangeTracker.Values.Keys);
            Assert.True(e.initializing);
            Assert.False(e.isLicensed);
            Assert.Equal(e.isTesting, e.Settings.isTesting);
            int definitions = 0;
            e.DefinitionChanged += () => definitions++;

            // A step named kInitializing leaves the power-on attribute unset and the extension
            // still initializing.
            Assert.Null(e.apply(Extension.kInitializing, (CPLLCSDKExtensionUIEnableDisable.kPowerOn, true)));
            Assert.Null(e.Attributes[CPLLCSDKExtensionUIEnableDisable.kPowerOn].Value);
            Assert.True(e.initializing);
            // An unknown key comes back as an entry error, and that failed step does not end
            // initializing.
            Assert.Contains("Bogus", e.apply("Main", ("Bogus", 1)).Keys);
            Assert.True(e.initializing);

            // The first clean Main step ends initializing: power-on is marked changed, the
            // definition changes once, and the panel shows the open icon, Waiting and the Motion
            // Buffer label.
            Assert.Null(e.apply("Main", (CPLLCSDKExtensionUIEnableDisable.kPowerOn, true)));
            Assert.True(e.Attributes[CPLLCSDKExtensionUIEnableDisable.kPowerOn].Changed);
            Assert.Equal(1, definitions);
            Assert.False(e.initializing);
            Assert.True(e.isInitialized);
            Assert.Equal(CPLLCSDKUIX.iOpen, e["PwrOn"]);
            Assert.Equal("Waiting", e["PageTitle"]);
            Assert.Equal("Motion Buffer", e["EdgeText"]);
            // UiDefinition is the XML built from CPLLCSDKUIX, and its page opens with the toggle
            // action.
            var ui = XElement.Parse((string)e["UiDefinition"]);
            Assert.Equal(CPLLCSDKUIX.aToggleVisibility, (string)ui.Element("page").Attribute("action"));

            // Applying the same value again leaves the attribute unchanged but still raises a
            // definition change, so the count reaches 2.
            Assert.Null(e.apply("Main", (CPLLCSDKExtensionUIEnableDisable.kPowerOn, true)));
            Assert.False(e.Attributes[CPLLCSDKExtensionUIEnableDisable.kPowerOn].Changed);
            Assert.Equal(2, definitions);
            // Toggling from power-on true disables the panel.
            e.run(CPLLCSDKUIX.aToggleVisibility);
            Assert.Equal("Disabled", e["PageTitle"]);
            // Both motion events still fire while the page shows Disabled.
            e.Events[CPLLCSDKUIX.aMotionPress].Trigger();
            e.Events[CPLLCSDKUIX.aMotionRelease].Trigger();
            Assert.Equal(new[] { CPLLCSDKUIX.aMotionPress, CPLLCSDKUIX.aMotionRelease }, e.fired);
        }

        [Fact]
        public void ThePanelTogglesFromThePowerOnState()
        {
            var e = _extension;
            // Power-on false leaves the extension disabled with the close icon; each toggle then
            // flips it, moving the title between Waiting and Disabled.
            e.apply("Main", (CPLLCSDKExtensionUIEnableDisable.kPowerOn, false));
            Assert.False(e.isEnabled);
            Assert.Equal(CPLLCSDKUIX.iClose, e["PwrOn"]);
            Assert.Equal("Disabled", e["PageTitle"]);
            e.run(CPLLCSDKUIX.aToggleVisibility);
            Assert.True(e.isEnabled);
            Assert.Equal(CPLLCSDKUIX.iOpen, e["PwrOn"]);
            Assert.Equal("Waiting", e["PageTitle"]);
            e.run(CPLLCSDKUIX.aToggleVisibility);
            Assert.False(e.isEnabled);
            Assert.Equal("Disabled", e["PageTitle"]);
        }

        [Fact]
        public void UnlicensedMotionIsDroppedAndTheRefusedKeyDisablesTheDefinition()
        {
            var e = _extension;
            // The key is refused: isLicensed stays false, the definition is disabled once, and
            // licenseStateChanged is not called, since the state stays unlicensed.
            e.apply("Main", (CPLLCSDKExtensionUIEnableDisable.kPowerOn, true), (Extension.kLicenseKey, "ABCD-1234"));
            Assert.False(e.isLicensed);
            Assert.Equal(1, e.disabled);
            Assert.Equal(0, e.licenseChanges);
            // Both motion actions execute but raise no event while unlicensed, and the title stays
            // Waiting.
            e.run(CPLLCSDKUIX.aMotionPress);
            e.run(CPLLCSDKUIX.aMotionRelease);
            Assert.Empty(e.fired);
            Assert.Equal("Waiting", e["PageTitle"]);
        }

        [Fact]
        public void TheDebugSwitchSwitchesTestingUntilDisposed()
        {
            var e = _extension;
            // The switch is a flag file in the SOLNOTEC directory.
            string flag = e.getDebugSwitch().Flag;
            Assert.False(e.isTesting);
            try
            {
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, flag, true);
                // The flag is noticed asynchronously, so the test waits for the callback instead
                // of checking at once.
                Assert.True(SupportTests.WaitFor(() => e.debugging.Count == 1));
                Assert.True(e.isTesting);
                Assert.True(e.Settings.isTesting);
                // While testing is on, console hooks are set on both the switch and the native
                // device; switching off clears the switch's hook.
                Assert.NotNull(e.getDebugSwitch().onConsole);
                Assert.NotNull(e.nd.onConsole);
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, flag, false);
                Assert.True(SupportTests.WaitFor(() => e.debugging.Count == 2));
                Assert.False(e.Settings.isTesting);
                Assert.Null(e.getDebugSwitch().onConsole);

                e.apply("Main", (CPLLCSDKExtensionUIEnableDisable.kPowerOn, true));
                // Disposing releases the extension's pollings and clears the ambient scope, so the
                // next flag change brings no third debugging call within two seconds.
                e.Dispose();
                Assert.Null(SOLNOTECPolling.ambient);
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, flag, true);
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(2, e.debugging.Count);
                // After disposal the toggle action still executes, but the title stays Waiting.
                e.run(CPLLCSDKUIX.aToggleVisibility);
                Assert.Equal("Waiting", e["PageTitle"]);
            }
            finally
            {
                // Clearing the flag in finally keeps a failed assertion from leaving testing on
                // for later tests.
                SOLNOTECFile.SetFlag(SOLNOTECFile.getSOLNOTECDirectory, flag, false);
            }
        }

        [Fact]
        public void NativePoolsFollowTheirFlagFileAndTheHostVersion()
        {
            var args = _extension.Args;
            // The flag file lives in the driver's data directory.
            string file = Path.Combine(_directory, CPLLCSDKDeviceSettings.kUseNativePoolsFile);
            Version reported = HostVersion.Current;
            try
            {
                // Turning the attribute on creates the file; with it present, nativePools gives
                // true on host 4.14 and false on 4.13.
                _extension.apply("Main", (Extension.kNativePool, true));
                Assert.True(File.Exists(file));
                HostVersion.Current = new Version(4, 14);
                Assert.True(CPLLCSDKExtension.nativePools(args));
                HostVersion.Current = new Version(4, 13);
                Assert.False(CPLLCSDKExtension.nativePools(args));
                HostVersion.Current = new Version(4, 14);
                // Turning the attribute off deletes the file, and then even 4.14 gives false.
                _extension.apply("Main", (Extension.kNativePool, false));
                Assert.False(File.Exists(file));
                Assert.False(CPLLCSDKExtension.nativePools(args));
            }
            finally
            {
                // HostVersion.Current is static and shared, so the reported version is put back
                // for other tests.
                HostVersion.Current = reported;
            }
        }
    }
}
