using System.Collections.Generic;
using SOLNOTEC.Support;
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Checks shared by drivers: the testing flag, the definition's items and the entry errors of
    /// connection settings.
    /// </summary>
    public static class CPLLCIO
    {
        #region Constants
        /// <summary>
        /// Drivers are tested while this flag is set in the SOLNOTEC directory.
        /// </summary>
        public const string kTestingFlag = "CPLLCIO.testing";
        public const string kIPAddress = "IPAddress";
        public const string kUsername = "Username";
        public const string kPassword = "Password";
        public const string kToken = "Token";
        public const string kURL = "URL";
        #endregion
        #region Methods
        public static bool isTesting()
        {
            return SOLNOTECFile.Exists(SOLNOTECFile.getSOLNOTECDirectory, kTestingFlag);
        }
        /// <summary>
        /// Every definition offers the licence key and native pool items.
        /// </summary>
        public static void fillIn(List<string> items)
        {
            foreach (string key in new[] { CPLLCSDKExtensionBase.kLicenseKey, CPLLCSDKExtensionBase.kNativePool })
            {
                if (!items.Contains(key))
                {
                    items.Add(key);
                }
            }
        }
        public static void invalidIPAddress(Dictionary<string, string> eDict, CPLLCSDKNativeDevice nd)
        {
            invalid(eDict, nd, kIPAddress);
        }
        public static void invalidUsernamePassword(Dictionary<string, string> eDict, CPLLCSDKNativeDevice nd)
        {
            invalid(eDict, nd, kUsername);
            invalid(eDict, nd, kPassword);
        }
        public static void invalidToken(Dictionary<string, string> eDict, CPLLCSDKNativeDevice nd)
        {
            invalid(eDict, nd, kToken);
        }
        public static void invalidURL(Dictionary<string, string> eDict, CPLLCSDKNativeDevice nd)
        {
            invalid(eDict, nd, kURL);
        }
        /// <summary>
        /// An empty value of key is an entry error.
        /// </summary>
        private static void invalid(Dictionary<string, string> eDict, CPLLCSDKNativeDevice nd, string key)
        {
            if (string.IsNullOrEmpty(nd.getString(key)))
            {
                eDict[key] = key + " is required";
            }
        }
        #endregion
    }
}
