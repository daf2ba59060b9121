namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// What a driver or extension tells of the device it serves.
    /// </summary>
    public class SOLNOTECBaseDevice
    {
        #region Public members
        public string Name;
        public string URL;
        #endregion
    }
}
