/*
 * Starts the time server on a background thread, then connects to local port 13 six times. The
 * first four clients reset at once, and the last two read a full reply that must parse as a time
 * near the local clock. Main then runs a second time while the first instance still holds the
 * port, and its console output must report a socket error.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace EldeRen
{
    public class TCPTimeServerTests
    {
        [Fact]
        public void ServesTimeThenReportsTakenPort()
        {
            new Thread(() => TCPTimeServer.Main(null)) { IsBackground = true }.Start();
            for (int i = 0; i < 6; i++)
            {
                TcpClient client = null;
                // Retries every 100 ms. Once tries reaches 50 the filter fails and the
                // SocketException escapes, so the server gets about five seconds to start
                // listening.
                for (int tries = 0; client == null; tries++)
                {
                    try
                    {
                        client = new TcpClient("127.0.0.1", 13);
                    }
                    catch (SocketException) when (tries < 50)
                    {
                        Thread.Sleep(100);
                    }
                }
                if (i < 4)
                {
                    // Clients that reset at once must not stop the server; several, as each races the reply.
                    client.LingerState = new LingerOption(true, 0);
                    client.Close();
                    continue;
                }
                client.ReceiveTimeout = 5000;
                // ReadToEnd returns only when the server closes the connection; a silent server
                // fails after the 5000 ms timeout instead of hanging.
                string reply = new StreamReader(client.GetStream()).ReadToEnd();
                client.Close();
                // Parses with the current culture and allows five seconds of drift either way.
                Assert.InRange((DateTime.Now - DateTime.Parse(reply)).TotalSeconds, -5, 5);
            }

            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Runs on the test thread, so it must return rather than loop; the port is still taken
            // by the background server.
            TCPTimeServer.Main(null);
            Assert.Contains("Error creating socket", output.ToString());
        }
    }
}
