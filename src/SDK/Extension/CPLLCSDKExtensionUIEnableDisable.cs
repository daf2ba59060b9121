using System;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Enables and disables its owner: the state starts from the power-on attribute, shows in the
    /// property of the same key, and sets the owner's isEnabled.
    /// </summary>
    public class CPLLCSDKExtensionUIEnableDisable : IDisposable
    {
        #region Constants
        public const string kPowerOn = "PwrOn";
        #endregion
        #region Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onValueChanged;
        #endregion
        #region Private members
        private readonly ICPLLCOwner _owner;
        private readonly string _key;
        #endregion
        #region Constructors
        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner, string key, int id)
        {
            _owner = owner;
            _key = key;
            Id = id;
        }
        #endregion
        #region Accessors
        public int Id { get; }
        public bool State { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// The state, for the log.
        /// </summary>
        public string stateText()
        {
            return State ? "enabled" : "disabled";
        }
        public void handleState(bool state)
        {
            try
            {
                State = state;
                _owner.isEnabled = state;
                onConsole?.Invoke($"{Id} {stateText()}");
                ((SOLNOTECProperty<string>)_owner.Properties[_key]).Value = state ? CPLLCSDKUIX.iOpen : CPLLCSDKUIX.iClose;
                onValueChanged?.Invoke(state);
            }
            catch (Exception e)
            {
                onException?.Invoke("handleState", e);
            }
        }
        public void establishAttributes()
        {
            _owner.Attributes[_key] = new CPLLCSDKAttribute();
        }
        /// <summary>
        /// A newly configured power-on value sets the state.
        /// </summary>
        public void retrieveAttributes()
        {
            if (_owner.Attributes[_key].Changed)
            {
                handleState(_owner.nd.getBool(_key));
            }
        }
        public void establishProperties()
        {
            _owner.Properties[_key] = new SOLNOTECProperty<string>(_owner, _key, CPLLCSDKUIX.iClose);
        }
        /// <summary>
        /// The helper has no actions of its own: the owner's toggle drives it.
        /// </summary>
        public void establishActions()
        {
        }
        /// <summary>
        /// The helper has no events of its own: the owner hears of changes through onValueChanged.
        /// </summary>
        public void establishEvents()
        {
        }
        /// <summary>
        /// The owner is not called back any more.
        /// </summary>
        public void Dispose()
        {
            onValueChanged = null;
        }
        #endregion
    }
}
