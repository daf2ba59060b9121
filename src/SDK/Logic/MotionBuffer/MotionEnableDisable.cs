/*
 * Enable/disable helper for the motion buffer, built on the shared extension base with the
 * power-on id and a zero argument, adding a toggle for the visibility action.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
namespace SOLNOTEC.SDK.Logic.MotionBuffer
{
    public class MotionEnableDisable : CPLLCSDKExtensionUIEnableDisable
    {
        #region Constructors
        /// <summary>
        /// Our class constructor.
        /// </summary>
        public MotionEnableDisable(ICPLLCOwner owner) : base(owner, kPowerOn, 0)
        {
        }
        public void toggle()
        {
            onConsole?.Invoke($"{Id} is {stateText()}, being toggled to {State}");
            // Requests the opposite of the current State.
            handleState(!State);
        }
        #endregion
    }
}
