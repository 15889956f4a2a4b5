using log4net;
using System;
using System.IO;
using Ionic.Zip;

namespace PrineNo
{
    /// <summary>
    /// Class with utility methods for the update service. 
    /// </summary>
    public static class PrineNoUtil
    {
        #region Fields

        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region public Properties

        /// <summary>
        /// Utility method to return the current system time. 
        /// </summary>
        public static long CurrentTimeMillis()
        {
            // Milliseconds since the Unix epoch in UTC, truncated toward zero; using UtcNow keeps
            // the value free of local time zone and daylight saving shifts.
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }

        /// <summary>
        /// Utility method to resolve the application data directory for application specific files. 
        /// </summary>
        /// <returns>A string representing the path to the application data directory</returns>
        public static string GetAppDataHome()
        {
            // Resolves to the machine-wide profile folder, so all users and the service share one
            // data tree.
            string globalApp = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%");
            return Path.Combine(globalApp, PrineNoConstants.MELTEREN_APPDATA_HOME);
        }

        /// <summary>
        ///  Utility function to decompress gzip file
        /// </summary>
        /// <param name="sourceFilePath">Path to the compressed source file</param>
        public static System.Xml.XmlDocument DecompressGzipXML(string sourceFilePath)
        {
            FileStream inFileStream = null;
            System.IO.Compression.GZipStream decompStream = null;
            try
            {
                // On any failure below, the exception is logged and null is returned, so callers
                // must check for null rather than catch.
                MelterenUpdater.Log.Debug("Decompressing file: " + sourceFilePath);
                // Get handle for the source file
                inFileStream = File.OpenRead(sourceFilePath);

                // Create compression stream that gives direct access to decompressed 
                // data while reading the compressed stm set
                decompStream = new System.IO.Compression.GZipStream(
                    inFileStream,
                    System.IO.Compression.CompressionMode.Decompress);
                StreamReader sr = new StreamReader(decompStream);
                String upd = sr.ReadToEnd();
                // The whole decompressed list is logged at debug level, so large lists produce
                // large log entries.
                MelterenUpdater.Log.Debug(PrineNoConstants.UPDATES_LIST_DEST_FILE_NAME + ": " + upd);
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(upd);
                decompStream.Close();
                inFileStream.Close();
                MelterenUpdater.Log.Debug("File Decompression finished.");
                return doc;
            }
            catch (Exception e)
            {
                MelterenUpdater.Log.Debug("Decompression failed.");
                MelterenUpdater.Log.Debug("source file path: " + sourceFilePath);
                MelterenUpdater.Log.Debug(e);
                // Close the streams here too, so that the file can be overwritten or deleted
                if (decompStream != null) decompStream.Close();
                if (inFileStream != null) inFileStream.Close();
            }
            return null;
        }

        /// <summary>
        /// Utility method to unzip a source archive into a destination directory. Existing files in the
        /// destination are over-written.  
        /// </summary>
        /// <param name="sourceArchive">The fully qualified source archive path</param>
        /// <param name="dest">The fully qualified path to the destination directory.</param>
        public static void UnzipArchive(String sourceArchive, String dest)
        {
            MelterenUpdater.Log.Write(String.Format("Unzipping {0} to {1}.", sourceArchive, dest));
            using (var archive = ZipFile.Read(sourceArchive))
            {
                // An empty or null destination means the current directory, resolved to an
                // absolute path so entry paths can be compared against it.
                string baseDir = Path.GetFullPath(String.IsNullOrEmpty(dest) ? "." : dest);
                foreach (var entry in archive)
                {
                    // Every entry is checked before extraction, so a name such as "../x" or an
                    // absolute path stops the unzip with an IOException instead of writing outside
                    // the destination. Entries extracted before the failing one stay on disk.
                    if (!IsWithinDirectory(baseDir, entry.FileName))
                    {
                        throw new IOException(String.Format("Archive entry {0} resolves outside of {1}.", entry.FileName, dest));
                    }
                    entry.Extract(dest, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// True when the entry resolves to the base directory itself or to a path below it.
        /// Comparison ignores case to match Windows paths.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string entryName)
        {
            // Trailing separators are removed so "C:\a\" and "C:\a" compare the same.
            string root = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string target = Path.GetFullPath(Path.Combine(root + Path.DirectorySeparatorChar, entryName))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The separator is appended before StartsWith so that a sibling like "C:\ab" does not
            // pass as being inside "C:\a".
            return target.Equals(root, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Utility method to reliably concantenate parts of a URL.  
        /// </summary>
        /// <returns>The combined URL.</returns>
        /// <param name="url1">URL section 1.</param>
        /// <param name="url2">URL section 2.</param>
        public static string URLCombine(string url1, string url2)
        {
            string updatesUrl;
            // handle malformed url1 that does not end with a '/'
            if (url1.Substring(url1.Length - 1).Equals("/"))
            {
                updatesUrl = url1 + url2;
            }
            else
            {
                updatesUrl = url1 + "/" + url2;
            }
            return updatesUrl;
        }

        /// <summary>
        /// Utility method to blindly extract a file name from a URL. 
        /// </summary>
        /// <param name="url">The URL to extract a file name from.</param>
        /// <returns>The extracted file name suffix.</returns>
        public static string ExtractFileName(string url)
        {
            return url.Substring(url.LastIndexOf("/") + 1);
        }

        /// <summary>
        /// Initialize the melteren application data directory tree.  
        /// </summary>
        public static void InitializeDirectoryTree()
        {
            try
            {
                // CreateDirectory also creates missing parents and does nothing for folders that
                // already exist, so this can run on every start. Failures are only logged.
                string globalApp = GetAppDataHome();
                string updatesPath = Path.Combine(globalApp, PrineNoConstants.UPDATES_HOME);
                string configPath = Path.Combine(globalApp, PrineNoConstants.CONFIG_HOME);
                string logPath = Path.Combine(globalApp, PrineNoConstants.LOG_HOME);
                Directory.CreateDirectory(updatesPath);
                Directory.CreateDirectory(configPath);
                Directory.CreateDirectory(logPath);
            }
            catch (Exception e)
            {
                MelterenUpdater.Log.Debug("Error initializing directory tree.");
                MelterenUpdater.Log.Debug(e);
            }
        }

        /// <summary>
        /// Determines if the given version in the update file set is newer than the version in the service. 
        /// </summary>
        /// <param name="candidate">The updated version number from the updates list.</param>
        /// <returns>True if the candidate version is newer, False otherwise</returns>
        public static bool IsVersionNewer(String candidate)
        {
            // Compares major, then minor, then release numerically; equal versions are not newer.
            // Example: "2.10.0" is newer than "2.9.14" because 10 > 9, even though a string
            // comparison would say otherwise.
            ClientVersion current = ParseVersion(PrineNoConstants.UPDATE_SERVICE_VERSION);
            ClientVersion candidateVersion = ParseVersion(candidate);
            if (candidateVersion.major > current.major)
            {
                return true;
            }
            else if (candidateVersion.major == current.major)
            {
                if (candidateVersion.minor > current.minor)
                {
                    return true;
                }
                else if (candidateVersion.minor == current.minor)
                {
                    if (candidateVersion.release > current.release)
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Parse a version string in Two dot notation into a ClientVersion structure. 
        /// </summary>
        /// <param name="version">The version string to parse</param>
        /// <returns>A ClientVersion structure for the given version string.</returns>
        public static ClientVersion ParseVersion(string version)
        {
            // Requires at least three dot-separated parts; fewer throw IndexOutOfRangeException,
            // extra parts are ignored, and non-numeric parts make int.Parse throw FormatException.
            string[] versionArray = version.Split('.');
            return new ClientVersion(versionArray[0], versionArray[1], versionArray[2]);
        }
        #endregion

        #region ClientVersion Structure
        /// <summary>
        /// Three-part version number compared field by field.
        /// </summary>
        public struct ClientVersion
        {
            public int major, minor, release;
            public ClientVersion(string major, string minor, string release)
            {
                this.major = int.Parse(major);
                this.minor = int.Parse(minor);
                this.release = int.Parse(release);
            }
            public ClientVersion(int major, int minor, int release)
            {
                this.major = major;
                this.minor = minor;
                this.release = release;
            }
            /// <summary>
            /// Equal only when all three fields match; any non-ClientVersion object is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ClientVersion)
                {
                    ClientVersion v = (ClientVersion)obj;
                    return this.major == v.major && this.minor == v.minor && this.release == v.release;
                }
                return false;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion
    }
}
