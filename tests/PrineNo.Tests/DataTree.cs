using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace PrineNo.Tests
{
    /// <summary>
    /// Points ALLUSERSPROFILE at one temp folder before the first test; the service logs into it
    /// from its first use on, so every test that reaches the service shares this collection.
    /// </summary>
    [CollectionDefinition("data tree")]
    public class DataTree : ICollectionFixture<DataTree>
    {
        public DataTree()
        {
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", NewFolder());
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "prineno-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static byte[] Gzip(string text)
        {
            var gzipped = new MemoryStream();
            using (var gzip = new GZipStream(gzipped, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return gzipped.ToArray();
        }

        public static string ReadLog()
        {
            string file = Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.LOG_HOME, Logging.Logger.LOG_FILE_NAME);
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
