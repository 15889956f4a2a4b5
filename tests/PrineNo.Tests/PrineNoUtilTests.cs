/*
 * Checks PrineNoUtil's helpers against files in fresh temp folders: reading a gzipped list,
 * extracting a zip only inside its destination, comparing dotted versions, joining URLs and taking
 * file names. It also checks the log lines written through MelterenUpdater.Log. It joins the "data
 * tree" collection so those lines land in the shared log file.
 */
using System.IO;
using Ionic.Zip;
using Xunit;

namespace PrineNo.Tests
{
    [Collection("data tree")]
    public class PrineNoUtilTests
    {
        [Fact]
        public void DecompressGzipXMLReadsAGzippedListAndGivesNullForAPlainFile()
        {
            string dir = DataTree.NewFolder();
            string gz = Path.Combine(dir, "list.xml.gz");
            File.WriteAllBytes(gz, DataTree.Gzip("<updates><update version=\"2.10.0\"/></updates>"));
            // The expected text has a space before "/>" because the parsed document serializes an
            // empty element that way, so it differs from the gzipped input.
            Assert.Equal("<updates><update version=\"2.10.0\" /></updates>", PrineNoUtil.DecompressGzipXML(gz).OuterXml);

            string plain = Path.Combine(dir, "list.xml");
            File.WriteAllText(plain, "<updates/>");
            // An ungzipped file yields null rather than an exception.
            Assert.Null(PrineNoUtil.DecompressGzipXML(plain));
            File.WriteAllBytes(plain, DataTree.Gzip("<updates/>"));
        }

        [Fact]
        public void UnzipArchiveOverwritesInsideTheDestinationAndRefusesEntriesOutsideIt()
        {
            string dir = DataTree.NewFolder();
            string dest = Directory.CreateDirectory(Path.Combine(dir, "dist")).FullName;
            File.WriteAllText(Path.Combine(dest, "a.txt"), "old");
            string zip = Path.Combine(dir, "update.zip");
            using (var archive = new ZipFile())
            {
                archive.AddEntry("a.txt", "new");
                archive.Save(zip);
            }
            PrineNoUtil.UnzipArchive(zip, dest);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a.txt")));

            string escaping = Path.Combine(dir, "escaping.zip");
            using (var archive = new ZipFile())
            {
                // "../outside.txt" resolves to dir, one level above dest, so extraction must throw
                // IOException and leave no file there.
                archive.AddEntry("../outside.txt", "x");
                archive.Save(escaping);
            }
            Assert.Throws<IOException>(() => PrineNoUtil.UnzipArchive(escaping, dest));
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
        }

        /// <summary>
        /// The rows bracket the running version. As text, "2.10.0" sorts before "2.9.14" and
        /// "2.9.2" sorts after it, so these results only hold if each part is compared as a number.
        /// </summary>
        [Theory]
        [InlineData("2.10.0", true)]
        [InlineData("2.9.15", true)]
        [InlineData("3.0.0", true)]
        [InlineData("2.9.14", false)]
        [InlineData("2.9.2", false)]
        [InlineData("1.99.99", false)]
        public void IsVersionNewerComparesEachPartAsANumber(string candidate, bool newer)
        {
            Assert.Equal(newer, PrineNoUtil.IsVersionNewer(candidate));
        }

        [Fact]
        public void URLCombineAddsOneSlashAndExtractFileNameTakesTheLastPart()
        {
            Assert.Equal("http://h/p/upd-list.xml.gz", PrineNoUtil.URLCombine("http://h/p", "upd-list.xml.gz"));
            // A trailing slash on the base still gives a single slash before the file name.
            Assert.Equal("http://h/p/upd-list.xml.gz", PrineNoUtil.URLCombine("http://h/p/", "upd-list.xml.gz"));
            Assert.Equal("update.zip", PrineNoUtil.ExtractFileName("http://h/p/update.zip"));
        }

        [Fact]
        public void LogWritesInfoAndDebugLinesIntoTheLogFolder()
        {
            MelterenUpdater.Log.Write("write-marker");
            MelterenUpdater.Log.Debug("debug-marker");
            string log = DataTree.ReadLog();
            // The logger name PrineNo.MelterenUpdater shows that MelterenUpdater.Log was set up
            // with that type. The double space after INFO comes from the padded level in the
            // layout.
            Assert.Contains("INFO  PrineNo.MelterenUpdater - write-marker", log);
            Assert.Contains("DEBUG PrineNo.MelterenUpdater - debug-marker", log);
        }
    }
}
