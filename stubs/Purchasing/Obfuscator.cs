// Stand-in for Unity IAP's receipt-validation key store (UnityEngine.Purchasing.Security). It
// decodes nothing: the obfuscated store keys stay unread.
namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        /// <summary>
        /// Returns no bytes, whatever it is given.
        /// </summary>
        public static byte[] DeObfuscate(byte[] data, int[] order, int key)
        {
            return new byte[0];
        }
    }
}
