#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

#endregion

namespace Trinity.Cameo
{
    /// <summary>
    ///  class for encryption and decryption
    /// </summary>
    /// <remarks>
    /// This class contain all of the functions for encryption and decryption that is used by Cameo services.
    /// </remarks>
    internal class CameoProvider
    {
        #region Members

        // Cameo Service provider for encryption and decryption
        private byte[] aesIV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10 };
        /// <summary>
        /// Field initializers run per instance, and the constructor adjusts these arrays once per
        /// instance, so the adjustment never accumulates.
        /// </summary>
        private byte[] aesKey = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 0x20 };

        // Cameo Service Provider for desEncryption and desDescryption
        private byte[] desKey = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        private byte[] desIV = { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CameoProvider()
        {
            // for Native Cameo encryption
            for (int i = 0; i < aesIV.Length; i++)
            {
                // Each IV byte is raised by one; Convert.ToByte throws OverflowException if a
                // result passes 255.
                aesIV[i] = Convert.ToByte(aesIV[i] + Convert.ToByte(1));
            }
            for (int i = 0; i < aesKey.Length; i++)
            {
                // Each key byte is lowered by one; Convert.ToByte throws OverflowException if a
                // result drops below 0.
                aesKey[i] = Convert.ToByte(aesKey[i] - Convert.ToByte(1));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Create Cameo Service Provider For Encryption
        /// </summary>
        /// <returns>ICryptoTransform instance</returns>
        private ICryptoTransform GetCameoServiceProviderForEncryption()
        {
            // With a 32-byte key and the default 128-bit block, this is AES-256 in CBC mode with
            // default PKCS7 padding, so the output is a multiple of 16 bytes.
            Rijndael rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Key = aesKey;
            rijndaelCipher.IV = aesIV;
            rijndaelCipher.Mode = CipherMode.CBC;
            return rijndaelCipher.CreateEncryptor();
        }

        /// <summary>
        /// Encrypt the data.
        /// </summary>
        /// <param name="bytesData">The bytes data.</param>
        /// <returns>encrypted bytes data</returns>
        private byte[] Encrypt(byte[] bytesData)
        {
            //Create an in memory stream for encrypting the data
            MemoryStream mStream = new MemoryStream();

            //Get the Cregtographic Service Provider
            ICryptoTransform des = GetCameoServiceProviderForEncryption();

            //Create Crytogrpahic Stream
            CryptoStream cryptoStream = new CryptoStream(mStream, des, CryptoStreamMode.Write);

            // Write cipher text to MemoryStream
            try
            {
                cryptoStream.Write(bytesData, 0, bytesData.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while writing encrypted data to the stream: \n" + ex.Message);
            }
            // FlushFinalBlock writes the last padded block; without it the final partial block
            // would be missing from the output.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            //Return the Encrypted data in bytes
            return mStream.ToArray();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Create Cameo Service Provider For Decryption
        /// </summary>
        /// <returns>ICruptoTransform instance</returns>
        private ICryptoTransform GetCameoServiceProviderForDecryption()
        {
            // Get the Cameo Service provider object
            Rijndael rijndaelCipher = new RijndaelManaged();

            // Set the required parameters
            rijndaelCipher.Mode = CipherMode.CBC;

            // Create the decryptor with key and IV
            return rijndaelCipher.CreateDecryptor(this.aesKey, this.aesIV);
        }

        /// <summary>
        /// Decrypt the bytes data.
        /// </summary>
        /// <param name="bytesData">The bytes data.</param>
        /// <returns>decrypted bytes data</returns>
        private byte[] Decrypt(byte[] bytesData)
        {
            //Create an in memory stream for decrypting the data
            MemoryStream mStream = new MemoryStream();

            //Get the Cregtographic Service Provider
            ICryptoTransform des = GetCameoServiceProviderForDecryption();

            //Create Crytogrpahic Stream
            CryptoStream cryptoStream = new CryptoStream(mStream, des, CryptoStreamMode.Write);

            // Write decrypted data to Memory stream
            try
            {
                cryptoStream.Write(bytesData, 0, bytesData.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while writing encrypted data to the stream: \n" + ex.Message);
            }
            // On decryption the final block is checked for padding, so wrong input or key throws
            // here, after the try block.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            //Return the Decrypted data in bytes
            return mStream.ToArray();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Encryption the password.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>secured password</returns>
        public String Encrypt(String value)
        {
            string encryptedValue = string.Empty;
            try
            {
                // A null value throws here and is reported as an ApplicationException.
                byte[] inputbytes = Encoding.UTF8.GetBytes(value);
                byte[] encryptBytes = Encrypt(inputbytes);
                encryptedValue = Convert.ToBase64String(encryptBytes);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Exception encrypting: " + e.Message);
            }
            return encryptedValue;
        }

        /// <summary>
        /// Decrypt the input value.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <returns>decrypted password</returns>
        public string Decrypt(string inputValue)
        {
            string decryptedValue = string.Empty;
            try
            {
                // The input must be Base64, as produced by Encrypt; any failure is rethrown as
                // ApplicationException carrying only the inner message.
                byte[] decryptBytes = Decrypt(Convert.FromBase64String(inputValue));
                decryptedValue = Encoding.UTF8.GetString(decryptBytes);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Exception decrypting. " + e.Message);
            }
            return decryptedValue;

        }

        #region DES method

        /// <summary>
        /// Encryption the password.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>secured password</returns>
        public String DESEncrypt(String value)
        {
            string encryptedValue = string.Empty;
            try
            {
                byte[] inputbytes = Encoding.UTF8.GetBytes(value);
                byte[] encryptBytes = DESEncrypt(inputbytes);
                for (int i = 0; i < encryptBytes.GetLength(0); i++)
                {
                    // Each byte becomes two letters 'a' to 'p', high nibble first: 60 gives 60/16
                    // = 3 'd' and 60%16 = 12 'm', so "dm".
                    encryptedValue += (char)(97 + encryptBytes[i] / 16);
                    encryptedValue += (char)(97 + encryptBytes[i] % 16);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Exception encrypting: " + e.Message);
            }
            return encryptedValue;
        }

        /// <summary>
        /// Encrypt the data.
        /// </summary>
        /// <param name="bytesData">The bytes data.</param>
        /// <returns>encrypted bytes data</returns>
        private byte[] DESEncrypt(byte[] bytesData)
        {
            //Create an in memory stream for encrypting the data
            MemoryStream mStream = new MemoryStream();

            //Get the Cregtographic Service Provider
            DES des = new DESCryptoServiceProvider();
            // DES uses 8-byte blocks, so the cipher text is a multiple of 8 bytes and the text
            // form a multiple of 16 letters.
            ICryptoTransform cryptTransformDES = des.CreateEncryptor(this.desKey, this.desIV);

            //Create Crytogrpahic Stream
            CryptoStream cryptoStream = new CryptoStream(mStream, cryptTransformDES, CryptoStreamMode.Write);

            // Write cipher text to MemoryStream
            try
            {
                cryptoStream.Write(bytesData, 0, bytesData.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while writing encrypted data to the stream: \n" + ex.Message);
            }
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            //Return the Encrypted data in bytes
            return mStream.ToArray();
        }

        /// <summary>
        /// Decrypt the input value.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <returns>decrypted password</returns>
        public string DESDecrypt(string inputValue)
        {
            string decryptedValue = string.Empty;
            try
            {
                char[] inputCharArr = inputValue.ToCharArray();
                // Integer division drops an odd trailing character.
                byte[] encryptedBytes = new byte[inputCharArr.GetLength(0) / 2];
                for (int i = 0; i < encryptedBytes.GetLength(0); i++)
                {
                    // Reverses the two-letter encoding: "dm" gives 16*3 + 12 = 60.
                    encryptedBytes[i] = (byte)(16 * (inputCharArr[2 * i] - 97) + (inputCharArr[2 * i + 1] - 97));
                }
                byte[] decryptBytes = DESDecrypt(encryptedBytes);
                decryptedValue = Encoding.UTF8.GetString(decryptBytes);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Exception decrypting. " + e.Message);
            }
            return decryptedValue;

        }

        /// <summary>
        /// Decrypt the bytes data.
        /// </summary>
        /// <param name="bytesData">The bytes data.</param>
        /// <returns>decrypted bytes data</returns>
        private byte[] DESDecrypt(byte[] bytesData)
        {
            //Create an in memory stream for decrypting the data
            MemoryStream mStream = new MemoryStream();

            //Get the Cregtographic Service Provider
            DES des = new DESCryptoServiceProvider();
            // Key and IV are the same arrays as in DESEncrypt, used unchanged.
            ICryptoTransform cryptTransformDES = des.CreateDecryptor(this.desKey, this.desIV);

            //Create Crytogrpahic Stream
            CryptoStream cryptoStream = new CryptoStream(mStream, cryptTransformDES, CryptoStreamMode.Write);

            // Write decrypted data to Memory stream
            try
            {
                cryptoStream.Write(bytesData, 0, bytesData.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while writing encrypted data to the stream: \n" + ex.Message);
            }
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            //Return the Decrypted data in bytes
            return mStream.ToArray();
        }

        #endregion

        #endregion

    }
}
