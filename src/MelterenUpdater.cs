/*
 * Runs as a Windows service whose timer calls CheckForUpdates, which reads the server from a
 * key=value config file, downloads a gzipped XML list of updates and then downloads and unzips
 * each listed update whose version is newer. A timestamp file in the updates folder limits real
 * checks to one per UPDATES_PERIOD, however often the timer fires. After anything is unpacked,
 * ShowClient sends a show command to the client over TCP through RemoteProcess. The static Log is
 * built in the static constructor, so helper code can log before OnStart runs.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

using PrineNo.IPC;
using PrineNo.Logging;

namespace PrineNo
{
    /// <summary>
    /// The melteren update service: checks the update server on a timer, downloads and unpacks
    /// newer updates into the data tree, flags them as pending and tells the client to show.
    /// </summary>
    public class MelterenUpdater : ServiceBase
    {
        #region Fields

        public static ILog Log;

        private Timer updateTimer;

        #endregion

        static MelterenUpdater()
        {
            // Set up on first use of the class, so PrineNoUtil can log before the service starts.
            Log = new Logger();
            Log.Initialize(typeof(MelterenUpdater));
        }

        static void Main()
        {
            ServiceBase.Run(new MelterenUpdater());
        }

        protected override void OnStart(string[] args)
        {
            PrineNoUtil.InitializeDirectoryTree();
            Log.Write("Update service " + PrineNoConstants.UPDATE_SERVICE_VERSION + " started.");
            // The first check runs after INITIAL_SLEEP_TIME, then again every
            // UPDATE_CHECK_INTERVAL, on thread-pool threads.
            updateTimer = new Timer(state => CheckForUpdates(), null,
                PrineNoConstants.INITIAL_SLEEP_TIME, PrineNoConstants.UPDATE_CHECK_INTERVAL);
        }

        protected override void OnStop()
        {
            // Disposing the timer stops further callbacks; this relies on OnStart having created
            // it.
            updateTimer.Dispose();
            Log.Write("Update service stopped.");
        }

        /// <summary>
        /// Fetches the updates list once every UPDATES_PERIOD, then downloads, unpacks and flags
        /// each update newer than this service. Failures are logged, never thrown.
        /// </summary>
        internal void CheckForUpdates()
        {
            try
            {
                string updatesHome = Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.UPDATES_HOME);
                string timestampFile = Path.Combine(updatesHome, PrineNoConstants.TIMESTAMP_FILE_NAME);
                // The stored value is in milliseconds and UPDATES_PERIOD is in seconds, hence the
                // factor of 1000. For example, with a period of 86400 a timestamp 3,600,000 ms old
                // gives 3,600,000 < 86,400,000, so the check is skipped. A file that is not a
                // number makes long.Parse throw, which is caught and logged below.
                if (File.Exists(timestampFile) && PrineNoUtil.CurrentTimeMillis() - long.Parse(File.ReadAllText(timestampFile))
                    < PrineNoConstants.UPDATES_PERIOD * 1000L)
                {
                    return;
                }
                string server = GetUpdateServer();
                Log.Write("Checking for updates at " + server);
                string listFile = Path.Combine(updatesHome, PrineNoConstants.UPDATES_LIST_FILE_NAME);
                using (WebClient web = new WebClient())
                {
                    web.DownloadFile(PrineNoUtil.URLCombine(server, PrineNoConstants.UPDATES_LIST_FILE_NAME), listFile);
                    XmlDocument list = PrineNoUtil.DecompressGzipXML(listFile);
                    if (list == null)
                    {
                        Log.Write("The updates list could not be read.");
                        // Returning here leaves the timestamp unwritten, so the next timer tick
                        // tries again.
                        return;
                    }
                    list.Save(Path.Combine(updatesHome, PrineNoConstants.UPDATES_LIST_DEST_FILE_NAME));
                    bool unpacked = false;
                    foreach (XmlElement update in list.SelectNodes("/updates/update"))
                    {
                        string version = update.GetAttribute("version");
                        // Every newer update unpacks into the same UPDATE_DIST_DIR and rewrites
                        // the flag, so when several are newer, the last one listed is the version
                        // left flagged.
                        if (!PrineNoUtil.IsVersionNewer(version))
                        {
                            continue;
                        }
                        string url = update.GetAttribute("url");
                        string archive = Path.Combine(updatesHome, PrineNoUtil.ExtractFileName(url));
                        Log.Write("Downloading update " + version + " from " + url);
                        web.DownloadFile(url, archive);
                        PrineNoUtil.UnzipArchive(archive, Path.Combine(updatesHome, PrineNoConstants.UPDATE_DIST_DIR));
                        File.WriteAllText(Path.Combine(updatesHome, PrineNoConstants.UPDATES_FLAG), version);
                        Log.Write("Update " + version + " is pending.");
                        unpacked = true;
                    }
                    if (unpacked)
                    {
                        // The client is told at most once per check, and only when at least one
                        // update was unpacked.
                        ShowClient();
                    }
                }
                // This is reached only when the whole check succeeds; any exception skips it, so a
                // failed check is retried on the next tick.
                File.WriteAllText(timestampFile, PrineNoUtil.CurrentTimeMillis().ToString());
            }
            catch (Exception e)
            {
                Log.Write("Update check failed: " + e.Message);
                Log.Debug(e);
            }
        }

        /// <summary>
        /// Sends MELTEREN_SHOW_COMMAND to the client; a client that is not listening is only logged.
        /// </summary>
        private static void ShowClient()
        {
            try
            {
                // ShowClient catches its own errors, so an unreachable client still lets the
                // timestamp be written.
                Log.Write("Client replied: " + new RemoteProcess().SendCommand(PrineNoConstants.MELTEREN_SHOW_COMMAND));
            }
            catch (Exception e)
            {
                Log.Write("The melteren client could not be reached: " + e.Message);
            }
        }

        /// <summary>
        /// The value of UPDATE_SERVER_KEY in the config file of key=value lines, else TEMP_UPDATE_SERVER.
        /// </summary>
        private static string GetUpdateServer()
        {
            string config = Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.CONFIG_HOME, PrineNoConstants.CONFIG_FILE_NAME);
            if (File.Exists(config))
            {
                foreach (string line in File.ReadAllLines(config))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0].Trim() == PrineNoConstants.UPDATE_SERVER_KEY)
                    {
                        // The first matching line wins, and later duplicates of the key are
                        // ignored.
                        return pair[1].Trim();
                    }
                }
            }
            return PrineNoConstants.TEMP_UPDATE_SERVER;
        }
    }
}
