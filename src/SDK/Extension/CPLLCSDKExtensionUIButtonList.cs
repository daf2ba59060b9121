using System.Collections.Generic;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// number buttons for item on the owner's UI. Button i shows as two properties of the owner:
    /// "coverType.item(first + i)", its label, and the same key with ".Selected", whether it is selected.
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        #region Protected members
        protected readonly List<SOLNOTECProperty<string>> _labels = new List<SOLNOTECProperty<string>>();
        protected readonly List<SOLNOTECProperty<bool>> _selected = new List<SOLNOTECProperty<bool>>();
        #endregion
        #region Constructors
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int first, string item, int number)
        {
            for (int i = 0; i < number; i++)
            {
                string key = $"{coverType}.{item}{first + i}";
                _labels.Add(new SOLNOTECProperty<string>(owner, key, string.Empty));
                _selected.Add(new SOLNOTECProperty<bool>(owner, key + ".Selected", false));
                owner.Properties[key] = _labels[i];
                owner.Properties[key + ".Selected"] = _selected[i];
            }
        }
        #endregion
    }
}
