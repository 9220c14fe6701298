/*
 * Deflate strategy options; Default is 0, so an unset value means Default.
 */
namespace ICSharpCode.SharpZipLib.Zip.Compression
{
    public enum DeflateStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }
}
