// Stands in for the RNCryptor library (not served on NuGet): its Encryptor and Decryptor in the
// RNCryptor v3 data format, password-based. Base64 of: version 3, options 1, 8-byte encryption
// salt, 8-byte HMAC salt, 16-byte IV, AES-256-CBC ciphertext (PKCS7), HMAC-SHA256 of all before.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RNCryptor
{
    static class Format
    {
        public const byte Version = 3;
        public const byte Options = 1;
        public const int SaltLength = 8;
        public const int IVLength = 16;
        public const int HmacLength = 32;
        public const int HeaderLength = 2 + SaltLength * 2 + IVLength;

        public static byte[] Key(string password, byte[] data, int saltOffset)
        {
            byte[] salt = new byte[SaltLength];
            Buffer.BlockCopy(data, saltOffset, salt, 0, SaltLength);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(password), salt, 10000))
                return pbkdf2.GetBytes(32);
        }

        public static byte[] Hmac(string password, byte[] data, int count)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Key(password, data, 2 + SaltLength)))
                return hmac.ComputeHash(data, 0, count);
        }

        public static Aes Cipher(string password, byte[] data)
        {
            byte[] iv = new byte[IVLength];
            Buffer.BlockCopy(data, 2 + SaltLength * 2, iv, 0, IVLength);
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key(password, data, 2);
            aes.IV = iv;
            return aes;
        }
    }

    public class Encryptor
    {
        public string Encrypt(string plaintext, string password)
        {
            byte[] header = new byte[Format.HeaderLength];
            header[0] = Format.Version;
            header[1] = Format.Options;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(header, 2, header.Length - 2);

            byte[] plain = Encoding.UTF8.GetBytes(plaintext);
            MemoryStream message = new MemoryStream();
            message.Write(header, 0, header.Length);
            using (Aes aes = Format.Cipher(password, header))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                message.Write(cipher, 0, cipher.Length);
            }

            byte[] hmac = Format.Hmac(password, message.ToArray(), (int)message.Length);
            message.Write(hmac, 0, hmac.Length);
            return Convert.ToBase64String(message.ToArray());
        }
    }

    public class Decryptor
    {
        // Returns "" when the text is not base64, not version 3, too short or its HMAC does not check.
        public string Decrypt(string encrypted, string password)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(encrypted);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException)
            {
                return "";
            }

            int cipherLength = data.Length - Format.HeaderLength - Format.HmacLength;
            // Only version 3 is read here, whereas the RNCryptor library also decrypts messages in
            // its older schemas.
            if (cipherLength < Format.IVLength || data[0] != Format.Version)
                return "";

            // Compares every byte, so the time taken tells nothing of where a forged HMAC differs.
            byte[] hmac = Format.Hmac(password, data, data.Length - Format.HmacLength);
            int difference = 0;
            for (int i = 0; i < Format.HmacLength; i++)
                difference |= hmac[i] ^ data[data.Length - Format.HmacLength + i];
            if (difference != 0)
                return "";

            using (Aes aes = Format.Cipher(password, data))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, Format.HeaderLength, cipherLength));
        }
    }
}
