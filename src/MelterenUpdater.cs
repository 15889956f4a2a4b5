using System;
using System.ServiceProcess;

using PrineNo.Logging;

namespace PrineNo
{
    /// <summary>
    /// The melteren update service.
    /// </summary>
    public class MelterenUpdater : ServiceBase
    {
        #region Fields

        public static ILog Log;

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
    }
}
