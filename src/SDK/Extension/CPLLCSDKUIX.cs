namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Action keys, trigger labels and icons of the panel, and the parts of a UI definition.
    /// </summary>
    public static class CPLLCSDKUIX
    {
        #region Constants
        public const string aToggleVisibility = "ToggleVisibility";
        public const string aMotionPress = "MotionPress";
        public const string aMotionRelease = "MotionRelease";
        public const string sTrigMotionPress = "Motion Press";
        public const string sTrigMotionRelease = "Motion Release";
        public const string iOpen = "open";
        public const string iClose = "close";
        #endregion
        #region Methods
        public static string uiHeader(bool feedback, bool click, bool room, bool tileOnly, bool home)
        {
            return $"<ui feedback=\"{flag(feedback)}\" click=\"{flag(click)}\" room=\"{flag(room)}\" tileOnly=\"{flag(tileOnly)}\" home=\"{flag(home)}\">";
        }
        /// <summary>
        /// A page that the panel opens with action.
        /// </summary>
        public static string uiPageBegin(string action)
        {
            return $"<page action=\"{action}\">";
        }
        public static string uiPageEnd()
        {
            return "</page>";
        }
        public static string uiFooter()
        {
            return "</ui>";
        }
        private static string flag(bool b)
        {
            return b ? "true" : "false";
        }
        #endregion
    }
}
