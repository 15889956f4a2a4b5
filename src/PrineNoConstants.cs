/*
 * Holds the names, paths, timings and defaults the update service reads: folder names placed under
 * the all-users profile directory, update file and flag names, a config key, IPC defaults and
 * delays. These are compile-time constants, so assemblies using them must be rebuilt after a
 * change.
 */
namespace PrineNo
{
	public static class PrineNoConstants
	{
		#region Constants

        // Service Constants
        public const string UPDATE_SERVICE_VERSION = "2.9.14";
        public const string SERVICE_EVENT_SOURCE_NAME   = "PrineNoSource";
        public const string SERVICE_EVENT_LOG_NAME      = "PrineNoLog"; 
        /// <summary>
        /// GetAppDataHome combines this folder name with %ALLUSERSPROFILE% to form the data root.
        /// </summary>
        public const string MELTEREN_APPDATA_HOME       = "melteren";
        /// <summary>
        /// InitializeDirectoryTree creates these three folders under that root.
        /// </summary>
        public const string UPDATES_HOME                = "updates";
        public const string CONFIG_HOME                 = "config";
        public const string LOG_HOME                    = "logs";

        // Update Constants
        public const string TIMESTAMP_FILE_NAME     = "timestamp";
        public const string CONFIG_FILE_NAME        = "melteren-updates.conf";
        /// <summary>
        /// Evaluates to 43200.
        /// </summary>
        public const int    UPDATES_PERIOD          = 12 * 60 * 60;
        /// <summary>
        /// Evaluates to 120000, which is two minutes if read as milliseconds.
        /// </summary>
        public const int    UPDATE_CHECK_INTERVAL   = 2*60*1000;
        public const string UPDATES_LIST_FILE_NAME  = "upd-list.xml.gz";
        /// <summary>
        /// DecompressGzipXML labels its logged output with this name.
        /// </summary>
        public const string UPDATES_LIST_DEST_FILE_NAME = "upd-list.xml";
        public const string TEMP_UPDATE_SERVER      = "http://updates.melteren.example/post296";
        public const string UPDATE_DIST_DIR         = "dist";

        // Update Flag Files
        public const string UPDATES_FLAG        = "updates-pending";
        public const string UPDATE_COMPLETE_FLAG= "update-complete";

        // Update Server Config Constants
        public const string UPDATE_SERVER_KEY   = "sys.updatesServer";

        // IPC Constants
        public const int    DEFAULT_REMOTE_SHELL_PORT       = 7600;
        public const string DEFAULT_REMOTE_SHELL_ADDRESS    = "localhost";
        public const string MELTEREN_SHOW_COMMAND               = "show";

        // Sleep constants 
        // INITIAL_SLEEP_TIME sets the time in miliseconds to delay the start of the service
        public const int INITIAL_SLEEP_TIME             = 3 * 60 * 1000;
		#endregion
	}
}
