using SOLNOTEC.BaseClass;
namespace CrestronDB.Shared
{
    /// <summary>
    /// A device shown as a list of buttons, under its cover type.
    /// </summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        #region Public members
        public string coverType;
        #endregion
    }
}
