using System;
namespace SOLNOTEC.Expection
{
    public static class SOLNOTECExceptionReport
    {
        #region Methods
        /// <summary>
        /// The text an exception is reported with: where it was caught, its type, message and stack.
        /// </summary>
        public static string Describe(string where, Exception e)
        {
            return $"Exception in {where}: {e.GetType().Name} {e.Message}\n{e.StackTrace}";
        }
        #endregion
    }
}
