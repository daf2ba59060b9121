/*
 * Pairs an owner with a list-buttons device and builds the device's button list on the owner's UI
 * once, at construction, through the virtual newList, which subclasses override to choose the kind
 * of list.
 */
using System;
using CrestronDB.Shared;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A device's buttons on its owner's UI; subclasses choose the kind of list through newList.
    /// </summary>
    public class CPLLCSDKDeviceButtonList
    {
        #region Delegates
        public Action<string> onConsole;
        #endregion
        #region Protected members
        protected CPLLCSDKExtensionUIButtonList _list;
        #endregion
        #region Private members
        private readonly ICPLLCOwner _owner;
        private readonly SOLNOTECListButtonsDevice _device;
        #endregion
        #region Constructors
        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
        {
            // Both fields must be set before newList runs, because the default newList reads them.
            // An override also runs before the subclass constructor body, so it can rely only on
            // these two fields.
            _owner = owner;
            _device = device;
            _list = newList(item, number);
        }
        #endregion
        #region Accessors
        public ICPLLCOwner getOwner()
        {
            return this._owner;
        }
        public SOLNOTECBaseDevice getDevice()
        {
            return this._device;
        }
        public SOLNOTECListButtonsDevice getButtonsDevice()
        {
            return this._device;
        }
        #endregion
        #region Methods
        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            // For coverType "Fan", item "Mode" and number 2, this adds owner properties
            // "Fan.Mode0" and "Fan.Mode1" plus their ".Selected" twins.
            return new CPLLCSDKExtensionUIButtonList(_owner, _device.coverType, 0, item, number);
        }
        #endregion
    }
}
