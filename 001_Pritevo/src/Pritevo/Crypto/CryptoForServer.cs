/*
 * Provides two string helpers. One encrypts UTF-8 text with Rijndael in CBC mode, using the shared
 * static key and a fixed IV, and returns Base64. The other returns a lowercase hex SHA-256 digest.
 */
namespace Pritevo.Crypto
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public class CryptoForServer
    {
        public static string prm_key = string.Empty;
        private const string prm_iv = "YOUR_16_BYTE_IV_";
        public static int player_id;

        public static string EncryptRJ256(string prm_text_to_encrypt)
        {
            RijndaelManaged managed = new RijndaelManaged();
            managed.Padding = PaddingMode.PKCS7;
            managed.Mode = CipherMode.CBC;
            // Sets a 256-bit key and 128-bit blocks. CreateEncryptor takes its key from the UTF-8
            // bytes of prm_key, which must be a length Rijndael accepts, and the IV bytes must be
            // 16 long to match the block size.
            managed.KeySize = 0x100;
            managed.BlockSize = 0x80;
            byte[] bytes = Encoding.UTF8.GetBytes(prm_key);
            byte[] rgbIV = Encoding.UTF8.GetBytes(prm_iv);
            ICryptoTransform cryptoTransform = managed.CreateEncryptor(bytes, rgbIV);
            MemoryStream stream = new MemoryStream();
            CryptoStream stream2 = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write);
            byte[] src = Encoding.UTF8.GetBytes(prm_text_to_encrypt);
            // Zero bytes are appended to reach a multiple of 16, and PKCS7 padding is added on
            // top. For example, 20 bytes grow to 32 and then encrypt to 48, since PKCS7 adds a
            // full block to aligned input.
            PadToMultipleOf(ref src, 0x10);
            stream2.Write(src, 0, src.Length);
            stream2.FlushFinalBlock();
            byte[] inArray = stream.ToArray();
            return Convert.ToBase64String(inArray);
        }

        public static string Hash_SHA256(string input)
        {
            using (SHA256 sha = new SHA256CryptoServiceProvider())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder builder = new StringBuilder(bytes.Length * 2);
                foreach (byte num in bytes)
                {
                    // Two lowercase hex digits per byte give a 64-character result.
                    builder.Append(num.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        private static void PadToMultipleOf(ref byte[] src, int pad)
        {
            // Rounds up to the next multiple of pad; Array.Resize fills the added bytes with
            // zeros, and empty input stays empty.
            int destinationArray = ((src.Length + pad) - 1) / pad * pad;
            Array.Resize<byte>(ref src, destinationArray);
        }
    }
}
