using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EldeRen
{
    public class TCPTimeServer
    {
        public static void Main(string[] Args)
        {
            // Port 13 is the daytime port; binding below it may need elevated rights.
            int port = 13;
            try
            {
                Socket sckT = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, port);
                sckT.Bind(endpoint);

                // Up to 10 pending connections queue while one is being answered.
                sckT.Listen(10);

                Console.WriteLine("Starting time server on TCP port {0}", port);
                Console.WriteLine("Press Ctrl+C to terminate server!");

                while (true)
                {
                    // Clients are served one at a time; Accept blocks, and an Accept error ends
                    // the whole server through the catch below.
                    Socket sckTChild = sckT.Accept();

                    string timestr;
                    // DateTime.Now is read once, so the date and time cannot straddle midnight and
                    // disagree; the text follows the current culture's formats.
                    DateTime now = DateTime.Now;
                    timestr = now.ToShortDateString() + " "
                              + now.ToLongTimeString();

                    byte[] arTime = Encoding.ASCII.GetBytes(timestr);

                    try
                    {
                        sckTChild.Send(arTime);

                        sckTChild.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException)
                    {
                        // The client reset or dropped the connection; serve the next one.
                    }
                    sckTChild.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error creating socket:\n{0}", e.ToString());
            }
        }
    }
}
