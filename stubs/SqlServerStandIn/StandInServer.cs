// Stand-in for SQL Server: the server that tests start in-process and Program starts from the command line. It
// listens on a loopback address and port given to it (port 0 picks a free one) and serves one database, read from
// a folder of CREATE scripts, to System.Data.SqlClient over TDS with a SQL login. It serves no other database, no
// Windows login, no encryption and no data of user tables.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>A stand-in SQL Server serving one database whose objects are the CREATE statements in a folder of .sql files.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly string folder;
        private readonly string address;
        private readonly int requestedPort;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        /// <summary>Sets up the server; <see cref="Start"/> reads the folder and listens.</summary>
        /// <param name="folder">Folder of .sql files holding the database's CREATE statements (batches separated by GO).</param>
        /// <param name="database">Name of the served database.</param>
        /// <param name="user">SQL login name the clients must give.</param>
        /// <param name="password">Password of that login.</param>
        /// <param name="port">TCP port; 0 picks a free one (read <see cref="Port"/> after <see cref="Start"/>).</param>
        /// <param name="address">Address to listen on, loopback by default.</param>
        public StandInServer(string folder, string database, string user, string password, int port = 0, string address = "127.0.0.1")
        {
            this.folder = folder;
            Database = database;
            User = user;
            Password = password;
            requestedPort = port;
            this.address = address;
        }

        public string Database { get; }
        public string User { get; }
        public string Password { get; }

        /// <summary>The port listened on, known after <see cref="Start"/>.</summary>
        public int Port { get; private set; }

        /// <summary>Number of objects (sys.objects rows) read from the folder.</summary>
        public int ObjectCount => Catalogue?.ObjectCount ?? 0;

        internal Catalogue Catalogue { get; private set; }

        /// <summary>Reads the folder and starts listening.</summary>
        public void Start()
        {
            Catalogue = new Catalogue(folder, Database);
            listener = new TcpListener(IPAddress.Parse(address), requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "SqlServerStandIn accept" }.Start();
        }

        /// <summary>Stops listening and closes the open connections.</summary>
        public void Stop()
        {
            var l = listener;
            listener = null;
            l?.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                {
                    try
                    {
                        client.Client?.Shutdown(SocketShutdown.Both); // wakes the session's blocked read
                    }
                    catch (SocketException)
                    {
                    }
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Accept()
        {
            var l = listener;
            try
            {
                while (l != null && listener == l)
                {
                    var client = l.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "SqlServerStandIn session" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                new TdsSession(this, client.GetStream()).Run();
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.Error.WriteLine("SqlServerStandIn: session ended: " + e.Message);
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }
    }
}
