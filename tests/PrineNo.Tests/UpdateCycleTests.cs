/*
 * Runs MelterenUpdater.CheckForUpdates end to end against a local HTTP server that serves a
 * gzipped update list and a zip. The first test also runs a TCP listener that stands in for the
 * client's command port. Before each check, Serve wipes the updates folder and rewrites the config
 * to point at the server. One test shows a newer version being downloaded, unpacked, flagged and
 * announced, after which a second check makes no request. The other shows that an equal version
 * fetches only the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace PrineNo.Tests
{
    [Collection("data tree")]
    public class UpdateCycleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so requests starts empty every time.
        /// </summary>
        private readonly string updates = Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.UPDATES_HOME);
        private readonly List<string> requests = new List<string>();

        [Fact]
        public void CheckUnpacksANewerUpdateFlagsItShowsTheClientAndWaitsOutThePeriod()
        {
            // Listens on the port RemoteProcess connects to, so the updater's show command reaches
            // this thread.
            var client = new TcpListener(IPAddress.Loopback, PrineNoConstants.DEFAULT_REMOTE_SHELL_PORT);
            client.Start();
            string command = null;
            var listening = new Thread(() =>
            {
                using (TcpClient connection = client.AcceptTcpClient())
                {
                    // SendCommand ends the command with "\n", so one ReadLine gets it. The reply
                    // ends with "\n" too, so the updater's ReadLine returns "shown-by-client".
                    command = new StreamReader(connection.GetStream()).ReadLine();
                    byte[] reply = Encoding.UTF8.GetBytes("shown-by-client\n");
                    connection.GetStream().Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true };
            listening.Start();
            using (Serve("2.10.0"))
            {
                new MelterenUpdater().CheckForUpdates();
                Assert.Equal(PrineNoConstants.MELTEREN_SHOW_COMMAND, command);
                client.Stop();
                Assert.Contains("Client replied: shown-by-client", DataTree.ReadLog());
                Assert.Equal("new files", File.ReadAllText(Path.Combine(updates, PrineNoConstants.UPDATE_DIST_DIR, "readme.txt")));
                Assert.True(File.Exists(Path.Combine(updates, PrineNoConstants.UPDATES_FLAG)));
                Assert.True(File.Exists(Path.Combine(updates, PrineNoConstants.UPDATES_LIST_DEST_FILE_NAME)));
                Assert.True(File.Exists(Path.Combine(updates, PrineNoConstants.TIMESTAMP_FILE_NAME)));
                // The list is fetched first, then the zip at the url it names.
                Assert.Equal(new[] { "/upd-list.xml.gz", "/update.zip" }, requests);

                new MelterenUpdater().CheckForUpdates();
                // The count stays at two: after the timestamp file is written, a second check
                // within the period makes no request.
                Assert.Equal(2, requests.Count);
            }
        }

        [Fact]
        public void CheckUnpacksNothingWhenNoVersionIsNewer()
        {
            // The served version equals the running one, so it is not newer and no zip is fetched.
            using (Serve(PrineNoConstants.UPDATE_SERVICE_VERSION))
            {
                new MelterenUpdater().CheckForUpdates();
                Assert.Equal(new[] { "/upd-list.xml.gz" }, requests);
                Assert.False(Directory.Exists(Path.Combine(updates, PrineNoConstants.UPDATE_DIST_DIR)));
                Assert.False(File.Exists(Path.Combine(updates, PrineNoConstants.UPDATES_FLAG)));
            }
        }

        /// <summary>
        /// Starts from an empty updates folder, points the config file at an HttpListener on
        /// 127.0.0.1 and serves a list naming update.zip under the given version, and the zip.
        /// </summary>
        private HttpListener Serve(string version)
        {
            if (Directory.Exists(updates))
            {
                Directory.Delete(updates, true);
            }
            PrineNoUtil.InitializeDirectoryTree();
            // Port 0 lets the system pick a free port. The listener is stopped so HttpListener can
            // take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            File.WriteAllText(Path.Combine(PrineNoUtil.GetAppDataHome(), PrineNoConstants.CONFIG_HOME, PrineNoConstants.CONFIG_FILE_NAME),
                PrineNoConstants.UPDATE_SERVER_KEY + "=" + server + "\n");

            var files = new Dictionary<string, byte[]>();
            // The url points back at this server, so the download arrives as /update.zip.
            files["/upd-list.xml.gz"] = DataTree.Gzip("<updates><update version=\"" + version + "\" url=\"" + server + "update.zip\"/></updates>");
            var zip = new MemoryStream();
            using (var archive = new Ionic.Zip.ZipFile())
            {
                archive.AddEntry("readme.txt", "new files");
                archive.Save(zip);
            }
            files["/update.zip"] = zip.ToArray();

            var listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. Once the caller's using
                        // disposes the listener, it throws, and the catch ends this thread.
                        HttpListenerContext context = listener.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        requests.Add(path);
                        // A path missing from files throws KeyNotFoundException, which the same
                        // catch swallows, ending the server.
                        context.Response.OutputStream.Write(files[path], 0, files[path].Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was closed
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
