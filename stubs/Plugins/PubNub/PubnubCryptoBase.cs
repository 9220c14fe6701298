// Stand-in for the PubNub Unity SDK 3.x: the base of the game's PubnubCrypto (key derivation and text encoding).
using System.Text;

namespace PubNubMessaging.Core
{
    /// <summary>
    /// The cipher key is hashed by the subclass; the first 32 hex digits of the hash, lower case,
    /// are the encryption key.
    /// </summary>
    public abstract class PubnubCryptoBase
    {
        private readonly string cipherKey;

        public PubnubCryptoBase(string cipher_key)
        {
            cipherKey = cipher_key;
        }

        protected abstract string ComputeHashRaw(string input);

        protected abstract string EncryptOrDecrypt(bool type, string plainStr);

        protected string GetEncryptionKey()
        {
            string hash = ComputeHashRaw(cipherKey).Replace("-", string.Empty).Substring(0, 32);
            return hash.ToLowerInvariant();
        }

        /// <summary>
        /// Writes every character above 127 as a \uXXXX escape.
        /// </summary>
        protected string EncodeNonAsciiCharacters(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                if (c > 127)
                {
                    builder.Append("\\u");
                    builder.Append(((int)c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
