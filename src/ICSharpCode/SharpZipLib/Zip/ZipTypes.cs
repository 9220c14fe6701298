/*
 * Zip archive types: method codes, update and Zip64 modes, test progress, and storage and
 * data-source contracts. IArchiveStorage reports its UpdateMode and hands out streams, and
 * ITaggedDataFactory builds tagged data from a tag and a byte slice given by offset and count.
 */
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    public enum CompressionMethod
    {
        /// <summary>
        /// Stored 0 and Deflated 8 are the standard ZIP method codes, hence the explicit,
        /// non-contiguous values.
        /// </summary>
        Stored = 0,
        Deflated = 8,
        Deflate64 = 9,
        BZip2 = 11,
        WinZipAES = 99
    }

    public enum FileUpdateMode
    {
        Safe,
        Direct
    }

    public enum TestOperation
    {
        Initialising,
        EntryHeader,
        EntryData,
        EntryComplete,
        MiscellaneousTests,
        Complete
    }

    public enum TestStrategy
    {
        FindFirstError,
        FindAllErrors
    }

    public enum UseZip64
    {
        Off,
        On,
        Dynamic
    }

    public delegate void ZipTestResultHandler(TestStatus status, string message);

    public interface IArchiveStorage
    {
        FileUpdateMode UpdateMode { get; }
        Stream GetTemporaryOutput();
        Stream ConvertTemporaryToFinal();
        Stream MakeTemporaryCopy(Stream stream);
        Stream OpenForDirectUpdate(Stream stream);
        void Dispose();
    }

    public interface IDynamicDataSource
    {
        Stream GetSource(ZipEntry entry, string name);
    }

    public interface IStaticDataSource
    {
        Stream GetSource();
    }

    internal interface ITaggedDataFactory
    {
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }
}
