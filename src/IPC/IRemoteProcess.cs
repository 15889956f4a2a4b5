using System;

namespace PrineNo.IPC
{
    /// <summary>
    /// Interface for sending commands to the remote melteren client via it's IPC interface. 
    /// </summary>
    interface IRemoteProcess
    {
        /// <summary>
        /// Sends one command string to the client and returns its reply text.
        /// </summary>
        String SendCommand(String command);
    }
}
