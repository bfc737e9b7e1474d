// Stand-in for SQL Server, which these machines lack: a TDS 7.4 listener on 127.0.0.1 that speaks as
// much of the protocol as Mono's SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL batches,
// transaction manager requests, the pooled connection's reset) and hands the T-SQL on to SQLite
// (Session.cs), one SQLite file per database in its data folder; "master" is the server itself.
// Usage: mono SqlServerStandIn.exe [port] [dataFolder] [login] [password]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private const byte PacketSqlBatch = 0x01;
        private const byte PacketAttention = 0x06;
        private const byte PacketReply = 0x04;
        private const byte PacketLogin7 = 0x10;
        private const byte PacketTransaction = 0x0E;
        private const byte PacketPrelogin = 0x12;
        private const byte StatusEndOfMessage = 0x01;
        private const byte StatusResetConnection = 0x08;

        private readonly TcpListener _listener;
        private readonly string _dataFolder;
        private readonly string _login;
        private readonly string _password;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public TdsServer(int port, string dataFolder, string login, string password)
        {
            _dataFolder = Path.GetFullPath(dataFolder);
            _login = login;
            _password = password;
            Directory.CreateDirectory(_dataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string data = args.Length > 1 ? args[1] : "sqlserver-data";
            string login = args.Length > 2 ? args[2] : "sa";
            string password = args.Length > 3 ? args[3] : "Jaldetia1";
            TdsServer server = new TdsServer(port, data, login, password);
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:{0}, data in {1}", server.Port, data);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            _listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                Thread serve = new Thread(() => Serve(client));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Session session = null;
            int packetSize = 4096;
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte type;
                    byte status;
                    byte[] message = ReadMessage(stream, out type, out status);
                    if (message == null)
                    {
                        break;
                    }
                    TokenWriter reply = new TokenWriter();
                    if (type == PacketPrelogin)
                    {
                        WritePrelogin(reply);
                    }
                    else if (type == PacketLogin7)
                    {
                        session = Login(message, reply, ref packetSize);
                    }
                    else if (session == null)
                    {
                        break;
                    }
                    else
                    {
                        if ((status & StatusResetConnection) != 0)
                        {
                            session.Reset();
                            reply.EnvChange(18, new byte[] { 0 }, new byte[] { 0 });
                        }
                        if (type == PacketSqlBatch)
                        {
                            session.RunBatch(Encoding.Unicode.GetString(message, SkipAllHeaders(message), message.Length - SkipAllHeaders(message)), reply);
                        }
                        else if (type == PacketTransaction)
                        {
                            Transaction(session, message, reply);
                        }
                        else if (type == PacketAttention)
                        {
                            reply.Done(0x0020, 0, 0);
                        }
                        else
                        {
                            reply.Error(50000, 16, string.Format("Request type 0x{0:X2} is not served by this stand-in.", type));
                            reply.Done(0x0002, 0, 0);
                        }
                    }
                    WriteMessage(stream, reply.ToArray(), packetSize);
                    if (type == PacketLogin7 && session == null)
                    {
                        // A failed login ends the connection, as SQL Server's does.
                        break;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                }
                client.Close();
                lock (_clients)
                {
                    _clients.Remove(client);
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            type = 0;
            status = 0;
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(stream, body, body.Length))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
                if ((header[1] & StatusEndOfMessage) != 0)
                {
                    return message.ToArray();
                }
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Splits a reply into packets of at most the negotiated size.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] payload, int packetSize)
        {
            int chunk = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = PacketReply;
                packet[1] = last ? StatusEndOfMessage : (byte)0;
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < payload.Length);
            stream.Flush();
        }

        private static int SkipAllHeaders(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }

        private static void WritePrelogin(TokenWriter reply)
        {
            // Options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then the data.
            byte[][] data =
            {
                new byte[] { 16, 0, 0, 0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 },
            };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                reply.Byte((byte)i);
                reply.UInt16BigEndian(offset);
                reply.UInt16BigEndian(data[i].Length);
                offset += data[i].Length;
            }
            reply.Byte(0xFF);
            foreach (byte[] option in data)
            {
                reply.Bytes(option);
            }
        }

        private Session Login(byte[] login, TokenWriter reply, ref int packetSize)
        {
            int requested = BitConverter.ToInt32(login, 8);
            if (requested >= 512 && requested <= 32767)
            {
                packetSize = requested;
            }
            string user = LoginString(login, 40, false);
            string password = LoginString(login, 44, true);
            string database = LoginString(login, 68, false);
            // Only the one login given at start-up is accepted, whereas SQL Server checks the name
            // and password against its own set of logins.
            if (user != _login || password != _password)
            {
                reply.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
                reply.Done(0x0002, 0, 0);
                return null;
            }
            if (string.IsNullOrEmpty(database))
            {
                database = "master";
            }
            Session session = new Session(_dataFolder);
            string error = session.Use(database);
            if (error != null)
            {
                session.Dispose();
                reply.Error(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
                reply.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
                reply.Done(0x0002, 0, 0);
                return null;
            }
            reply.EnvChange(1, TokenWriter.BVarChar(database), TokenWriter.BVarChar("master"));
            reply.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
            reply.EnvChange(4, TokenWriter.BVarChar(packetSize.ToString()), TokenWriter.BVarChar("4096"));
            reply.LoginAck();
            reply.Done(0, 0, 0);
            return session;
        }

        /// <summary>
        /// Reads one of LOGIN7's offset/length strings; the password's bytes are scrambled.
        /// </summary>
        private static string LoginString(byte[] login, int at, bool scrambled)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int chars = BitConverter.ToUInt16(login, at + 2);
            byte[] bytes = new byte[chars * 2];
            Buffer.BlockCopy(login, offset, bytes, 0, bytes.Length);
            if (scrambled)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                }
            }
            return Encoding.Unicode.GetString(bytes);
        }

        private static void Transaction(Session session, byte[] message, TokenWriter reply)
        {
            int at = SkipAllHeaders(message);
            int request = BitConverter.ToUInt16(message, at);
            string error;
            switch (request)
            {
                case 5:
                    error = session.Begin();
                    if (error == null)
                    {
                        reply.EnvChange(8, TokenWriter.BVarByte(session.TransactionId), new byte[] { 0 });
                    }
                    break;
                case 7:
                case 8:
                    byte[] id = session.TransactionId;
                    error = request == 7 ? session.Commit() : session.Rollback();
                    if (error == null)
                    {
                        reply.EnvChange(request == 7 ? (byte)9 : (byte)10, new byte[] { 0 }, TokenWriter.BVarByte(id));
                    }
                    break;
                // Transaction manager requests other than begin, commit and rollback (save points,
                // for one) end in an error here; SQL Server serves them.
                default:
                    error = string.Format("Transaction request {0} is not served by this stand-in.", request);
                    break;
            }
            if (error != null)
            {
                reply.Error(3902, 16, error);
                reply.Done(0x0002, 0, 0);
                return;
            }
            reply.Done(0, 0, 0);
        }
    }
}
