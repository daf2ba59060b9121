/*
 * Makes a button-list device use an interlock list, and reads that list's current value and sets
 * its mode by casting the inherited _list to the interlock type.
 */
using SOLNOTEC.BaseClass;

using SOLNOTEC.SDK.Extension;
using CrestronDB.Shared;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {

        }
        /// <summary>
        /// Logs the device and item name before building the list.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(string.Format("{0}.{1} newDevice", this.getDevice().Name, item));
            return new CPLLCSDKExtensionUIListInterlock(this.getOwner(), this.getButtonsDevice().coverType, 100, item, number);
        }

        public string Current
        {
            get
            {
                // Gives an empty string when _list is null, is not an interlock list, or has no
                // current value.
                return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

            }
        }
        /// <summary>
        /// Still logs even when _list is not an interlock list and the mode call is skipped.
        /// </summary>
        public void setMode(string mode)
        {
            onConsole?.Invoke("setMode : " + this.getDevice().Name + " to " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);           
        }

    }
}
