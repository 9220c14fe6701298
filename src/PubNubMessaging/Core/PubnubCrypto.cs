/*
 * Supplies the SHA-256 hash and the AES string transform that the PubNub crypto base class relies
 * on. Both methods work on UTF-8 text, and encrypted output is Base64 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PubNubMessaging.Core {
    public class PubnubCrypto:PubnubCryptoBase {

		public PubnubCrypto(string cipher_key): base(cipher_key){
		}
		
		/// <summary>
		/// Produces uppercase hex byte pairs joined by hyphens, since BitConverter.ToString formats
		/// hash bytes as "AB-CD-...".
		/// </summary>
		protected override string ComputeHashRaw(string input) {
			HashAlgorithm hashAlgo = new SHA256Managed ();
			byte[] inputBytes = Encoding.UTF8.GetBytes(input);
			byte[] hash = hashAlgo.ComputeHash (inputBytes);
			string hashStr = BitConverter.ToString (hash);
			return hashStr;
		}

		/// <summary>
		/// Encrypts when type is true and decrypts otherwise, using AES with 256-bit keys, CBC
		/// mode, PKCS7 padding and a fixed IV. The key is the ASCII bytes of GetEncryptionKey,
		/// which must be 32 bytes long for a 256-bit key.
		/// </summary>
		protected override string EncryptOrDecrypt(bool type, string plainStr) {
			RijndaelManaged rijndaelCipher = new RijndaelManaged ();

			rijndaelCipher.KeySize = 256;
			rijndaelCipher.BlockSize = 128;
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;
			rijndaelCipher.IV = Encoding.ASCII.GetBytes ("0123456789012345");
			rijndaelCipher.Key = Encoding.ASCII.GetBytes (this.GetEncryptionKey());

            if (type) {
                ICryptoTransform transform = rijndaelCipher.CreateEncryptor ();
				// Non-ASCII characters go through the base class encoder before UTF-8 encoding, so
				// encryption and decryption are not exact inverses for such text.
				plainStr = EncodeNonAsciiCharacters (plainStr);
                
				byte[] plainText = Encoding.UTF8.GetBytes (plainStr);
				byte[] cipherText = transform.TransformFinalBlock (plainText, 0, plainText.Length);

                return Convert.ToBase64String (cipherText);
			} else {
                try {
                    ICryptoTransform decrypt = rijndaelCipher.CreateDecryptor ();
                    // The input must be Base64; bad Base64 or bad padding throws, and the
                    // exception is passed on to the caller.
                    byte[] encryptedBytes = System.Convert.FromBase64CharArray (plainStr.ToCharArray (), 0, plainStr.Length);
                    string unencryptedMessage = Encoding.UTF8.GetString (decrypt.TransformFinalBlock (encryptedBytes, 0, encryptedBytes.Length));

                    return unencryptedMessage;
                } catch(System.Exception ex) {
                    throw ex;
                }
			}

		}
    }
}
