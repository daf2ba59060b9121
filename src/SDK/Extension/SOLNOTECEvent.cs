namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// An event registered with the host by its key; Trigger fires it to the host.
    /// </summary>
    public class SOLNOTECEvent
    {
        #region Private members
        private readonly ICPLLCOwner _owner;
        private readonly string _key;
        #endregion
        #region Constructors
        /// <summary>
        /// label is the name sequences show it by; forSequences that they may start on it.
        /// </summary>
        public SOLNOTECEvent(ICPLLCOwner owner, string key, string label, bool forSequences)
        {
            _owner = owner;
            _key = key;
            owner.Entity.RegisterEvent(key);
        }
        #endregion
        #region Methods
        public void Trigger()
        {
            _owner.Entity.RaiseEvent(_key);
        }
        public static void Remove(ICPLLCOwner owner, string key)
        {
            owner.Events.Remove(key);
            owner.Entity.UnregisterEvent(key);
        }
        #endregion
    }
}
