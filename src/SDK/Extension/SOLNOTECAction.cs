using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An action registered with the host by its key; onExecuted runs when the host executes it.
    /// </summary>
    public class SOLNOTECAction
    {
        #region Events
        public event Action<string, IDictionary<string, DriverEntityValue>> onExecuted;
        #endregion
        #region Methods
        /// <summary>
        /// An action of the panel.
        /// </summary>
        public static SOLNOTECAction UI(ICPLLCOwner owner, string key)
        {
            var action = new SOLNOTECAction();
            owner.Entity.RegisterAction(key, action.execute);
            return action;
        }
        /// <summary>
        /// An action that sequences call; label is the name they show it by.
        /// </summary>
        public static SOLNOTECAction SQ(ICPLLCOwner owner, string key, string label)
        {
            return UI(owner, key);
        }
        public static void Remove(ICPLLCOwner owner, string key)
        {
            owner.Entity.UnregisterAction(key);
        }
        private void execute(string key, IDictionary<string, DriverEntityValue> parameters)
        {
            onExecuted?.Invoke(key, parameters);
        }
        #endregion
    }
}
