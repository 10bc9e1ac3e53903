// Stand-in for UnityEngine.Windows.Crypto, through System.Security.Cryptography.
namespace UnityEngine.Windows
{
    public static class Crypto
    {
        public static byte[] ComputeMD5Hash(byte[] buffer)
        {
            return System.Security.Cryptography.MD5.HashData(buffer);
        }

        public static byte[] ComputeSHA1Hash(byte[] buffer)
        {
            return System.Security.Cryptography.SHA1.HashData(buffer);
        }
    }
}
