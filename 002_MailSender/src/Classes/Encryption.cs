using System.Security.Cryptography;
using System.IO;
using System.Text;
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender.Classes.Security
{
    /// <summary>
    /// Password-based Rijndael helpers. A string encrypted here only round-trips through
    /// DecryptString with the same password, the same salt and the same text encoding.
    /// </summary>
    public class Encryption
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // Encrypt any array of bytes using the Rijndael encryption algorithm.
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            // Create a MemoryStream to hold the encrypted or decrypted data.
            MemoryStream ms = new MemoryStream();

            // Create a Rijndael algorithm object.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;

            // The CryptoStream class will perform the encryption or decryption.
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            // First encrypt or decrypt the data, then write it to the MemoryStream.
            cs.Write(clearText, 0, clearText.Length);
            // Close flushes the final padded block into ms. Reading ms before this would lose the
            // tail of the cipher text.
            cs.Close();
            
            // Convert the contents of the MemoryStream to a byte array and return it.
            byte[] encryptedData = ms.ToArray();
            return (encryptedData);
        }
        /// <summary>
        /// Encrypt any string value using the Rijndael encryption algorithm
        /// and using the Password as the shared secret.
        /// </summary>
        /// <param name="clearText">The string you want to encrypt.</param>
        /// <param name="Password">The shared secret used during encryption.</param>
        /// <returns>The Base64 encoded cipher text, or null when the encryption fails.</returns>
        public static string EncryptString(string clearText, string Password)
        {
            try
            {
                // First we need to turn the input string into a byte array.
                byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);

                // Then, we need to turn the password into Key and IV
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

                // The key is taken before the IV from one derivation stream, as 32 bytes then 16
                // bytes. DecryptString requests the same sizes in the same order, so changing
                // either side breaks decryption.
                byte[] encryptedData = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                return Convert.ToBase64String(encryptedData);
            }
            catch (CryptographicException ex)
            {
                log.Exception(ex);
                // Only CryptographicException becomes null. Other exceptions, such as one from a
                // null argument, reach the caller.
                return null;
            }
        }

        /// <summary>
        /// Decrypt any array of bytes using the Rijndael encryption algorithm.
        /// </summary>
        /// <param name="cipherData">The data bytes you want to decrypt.</param>
        /// <param name="Key">The key used during decryption.</param>
        /// <param name="IV">The initialization vector used during decryption.</param>
        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            //Create a MemoryStream that is going to hold the data to decrypt.
            MemoryStream ms = new MemoryStream();

            // Create a Rijndael algorithm class. We are going to decrypt a Rijndael stream.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

            // Write cipherData bytes to ms(MemoryStream)
            cs.Write(cipherData, 0, cipherData.Length);
            // With a wrong password, the padding check at Close usually throws
            // CryptographicException, which the public overload turns into null.
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
        /// <summary>
        /// Decrypt any string value using the Rijndael encryption algorithm
        /// and using the Password as the shared secret.
        /// </summary>
        /// <param name="cipherText">The string you want to decrypt.</param>
        /// <param name="Password">The shared secret used during encryption.</param>
        public static string DecryptString(string cipherText, string Password)
        {
            try
            {
                // First we need to convert the Base64 string into a byte array.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                // Then, we need to turn the password into Key and IV
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

                byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            catch (CryptographicException ex)
            {
                log.Exception(ex);
                return null;
            }
        }
    }
}
