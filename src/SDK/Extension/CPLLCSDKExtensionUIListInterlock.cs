namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list that keeps one mode: each mode gets the next free button, and only the
    /// current mode's button shows as selected.
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        #region Constructors
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int first, string item, int number)
            : base(owner, coverType, first, item, number)
        {
        }
        #endregion
        #region Accessors
        public string Current { get; private set; }
        #endregion
        #region Methods
        /// <summary>
        /// Makes mode current; when every button holds another mode, none shows as selected.
        /// </summary>
        public void setMode(string mode)
        {
            Current = mode;
            int index = _labels.FindIndex(b => b.Value == mode);
            if (index < 0)
            {
                index = _labels.FindIndex(b => b.Value == string.Empty);
            }

            if (index >= 0)
            {
                _labels[index].Value = mode;
            }

            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].Value = i == index;
            }
        }
        #endregion
    }
}
