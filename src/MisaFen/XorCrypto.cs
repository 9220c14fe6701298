namespace MisaFen
{
    /// <summary>
    /// Holder for the obfuscated keys in the server settings (pnpub/pnsub). No decoder is kept
    /// here: Decrypt hands the value on exactly as it came.
    /// </summary>
    public class XorCrypto
    {
        public string Decrypt(string value)
        {
            return value;
        }
    }
}
