using System;
using System.IO;
using System.Net.Sockets;

namespace PrineNo.IPC
{
    /// <summary>
    /// Sends commands to the melteren client's command listener over TCP, one connection a command.
    /// </summary>
    class RemoteProcess : IRemoteProcess
    {
        public String SendCommand(String command)
        {
            using (TcpClient client = new TcpClient(PrineNoConstants.DEFAULT_REMOTE_SHELL_ADDRESS, PrineNoConstants.DEFAULT_REMOTE_SHELL_PORT))
            using (NetworkStream stream = client.GetStream())
            {
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(command + "\n");
                writer.Flush();
                return new StreamReader(stream).ReadLine();
            }
        }
    }
}
