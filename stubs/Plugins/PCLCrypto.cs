// Stand-in for the PCLCrypto package, which NuGet does not serve here. Only the members that
// App.Encrypt and App.Decrypt call; the work is handed to System.Security.Cryptography's AES.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesEcb,
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            return new CryptographicKey { Key = keyMaterial };
        }
    }

    public class CryptographicKey
    {
        public byte[] Key;
    }

    public static class WinRTExtensions
    {
        /// <summary>
        /// The algorithm argument is ignored: every provider here does AES-ECB without padding,
        /// whereas PCLCrypto opens the algorithm it is given.
        /// </summary>
        public static SymmetricKeyAlgorithmProvider OpenAlgorithm(this SymmetricKeyAlgorithmProviderFactory factory, SymmetricAlgorithm algorithm)
        {
            return new SymmetricKeyAlgorithmProvider();
        }
    }

    public static class WinRTCrypto
    {
        public static readonly SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider = new SymmetricKeyAlgorithmProviderFactory();

        public static class CryptographicBuffer
        {
            public static byte[] CreateFromByteArray(byte[] value) => value;

            public static byte[] ConvertStringToBinary(string value, Encoding encoding) => encoding.GetBytes(value);

            public static string ConvertBinaryToString(Encoding encoding, byte[] buffer) => encoding.GetString(buffer, 0, buffer.Length);

            public static void CopyToByteArray(byte[] buffer, out byte[] value) => value = buffer;
        }

        /// <summary>AES in ECB mode with no padding: the caller pads to whole blocks itself.</summary>
        public static class CryptographicEngine
        {
            public static byte[] Encrypt(CryptographicKey key, byte[] data, byte[] iv)
            {
                using (var aes = Create(key))
                using (var transform = aes.CreateEncryptor())
                    return transform.TransformFinalBlock(data, 0, data.Length);
            }

            public static byte[] Decrypt(CryptographicKey key, byte[] data, byte[] iv)
            {
                using (var aes = Create(key))
                using (var transform = aes.CreateDecryptor())
                    return transform.TransformFinalBlock(data, 0, data.Length);
            }

            static Aes Create(CryptographicKey key)
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key.Key;
                return aes;
            }
        }
    }
}
