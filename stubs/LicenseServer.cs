// Stand-in for the licence server, which is not on these machines: it refuses every key, always.
namespace Stubs
{
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the server whether the key licenses the product; the stand-in's answer is always no.
        /// </summary>
        public static bool Check(string product, string id, string bundle, string key)
        {
            return false;
        }
    }
}
