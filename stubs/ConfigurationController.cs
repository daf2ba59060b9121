// Stand-in for the controller's driver SDK: the controller through which the host applies configuration values.
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK.Scripting
{
    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction
        {
            Apply
        }

        /// <summary>
        /// The host applies the values of one configuration step; null means no errors.
        /// </summary>
        public abstract ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values);
    }

    /// <summary>
    /// Hands the values the host applies to the driver's function.
    /// </summary>
    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values);

        private readonly ApplyConfigurationItemValuesFunc _func;

        public DelegateDataDrivenConfigurationController(DriverControllerCreationArgs args, ApplyConfigurationItemValuesFunc func)
        {
            _func = func;
        }

        public override ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            return _func(action, stepId, values);
        }
    }
}
