/*
 * Tests a driver built on CPLLCSDKExtension. ConnectionDriver registers five connection attributes
 * between beginExtension and endExtension, and runs four connection checks on every applied step.
 * One test shows that empty or absent settings come back from the configuration controller as
 * entry errors. The other drives the retry that linkAgain starts, reading its polling through
 * reflection from the private _polling field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Scripting;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// A driver built on the extension base that checks its connection settings.
    /// </summary>
    public class ConnectionDriver : CPLLCSDKExtension
    {
        public ConnectionDriver()
            : base(new DriverControllerCreationArgs(), new DriverImplementationResources(), new SOLNOTECBaseDevice { Name = "Connection" },
                new CPLLCSDKDeviceSettings { licenseKey = "driver-connection" }, "Connection Driver")
        {
            beginExtension(false, false);
            // Each connection key needs an attribute here, or the checks have no value to inspect.
            foreach (string key in new[] { CPLLCIO.kIPAddress, CPLLCIO.kUsername, CPLLCIO.kPassword, CPLLCIO.kToken, CPLLCIO.kURL })
            {
                Attributes[key] = new CPLLCSDKAttribute();
            }

            // endExtension is given the override below, which the configuration controller ends up
            // calling when the host applies values.
            endExtension(ApplyConfigurationItems);
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            // The checks run after the base call; with the values of the first test they report
            // Username (empty), Password and URL (absent), and nothing for IPAddress or Token.
            base.ApplyConfigurationItems(action, stepId, values);
            invalidIPAddress();
            invalidUsernamePassword();
            invalidToken();
            invalidURL();
            return handleApplyConfigurationItemsReturn();
        }

        public void link(Action action) => linkAgain(action);

        public void linked() => linkDone();
    }

    public class DriverTests
    {
        [Fact]
        public void EmptyConnectionSettingsAreEntryErrors()
        {
            using var driver = new ConnectionDriver();
            var values = new Dictionary<string, DriverEntityValue?>
            {
                [CPLLCIO.kIPAddress] = new DriverEntityValue("panel.local"),
                [CPLLCIO.kUsername] = new DriverEntityValue(string.Empty),
                [CPLLCIO.kToken] = new DriverEntityValue("t0ken")
            };
            var errors = driver.ConfigurationController.ApplyConfigurationItemValues(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "Main", values);
            // The keys are sorted before comparing, so the order the checks add errors in does not
            // matter.
            Assert.Equal(new[] { CPLLCIO.kPassword, CPLLCIO.kURL, CPLLCIO.kUsername }, new SortedSet<string>(errors.Keys));
        }

        [Fact]
        public void LinkAgainKeepsOnePollingWithTheLatestLinkUntilLinkDone()
        {
            // _polling is private, so reflection is the only way to see which polling linkAgain
            // holds.
            FieldInfo field = typeof(CPLLCSDKExtension).GetField("_polling", BindingFlags.NonPublic | BindingFlags.Instance);
            using var driver = new ConnectionDriver();
            // Building the driver makes it the ambient scope, so the pollings it starts take it as
            // their scope.
            Assert.Same(driver, SOLNOTECPolling.ambient);
            Action first = () => { }, second = () => { };
            driver.link(first);
            var polling = (SOLNOTECPolling)field.GetValue(driver);
            Assert.Same(driver, polling.scope);
            Assert.Equal(900, polling.backoffMaximum);
            // A second link while one is pending reuses the same polling and only swaps its
            // callback for the latest one.
            driver.link(second);
            Assert.Same(polling, field.GetValue(driver));
            Assert.Same(second, polling.onTimedout);
            driver.linked();
            // linkDone drops the polling, and the next link then starts a new one.
            Assert.Null(field.GetValue(driver));
            driver.link(first);
            Assert.NotSame(polling, field.GetValue(driver));
        }
    }
}
