// Stand-in for the game's server: a running server, to stop it.
using System.Net;

namespace GameServer
{
    /// <summary>
    /// A server started by Server.Start.
    /// </summary>
    public class ServerHandle
    {
        internal ServerHandle(HttpListener listener, int port)
        {
            Listener = listener;
            Port = port;
        }

        internal HttpListener Listener { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// http://127.0.0.1:{port}/, the client's server address.
        /// </summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Stop()
        {
            if (Listener.IsListening)
            {
                Listener.Stop();
            }
            Listener.Close();
        }
    }
}
