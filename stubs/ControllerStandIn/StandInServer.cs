// Stand-in for the communication manager and the controller behind it (not the real product):
// listens on 127.0.0.1 and answers the 0x42A1 frames of the tracer and logger protocol classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ControllerStandIn
{
    /// <summary>
    /// Plays the communication manager: accepts connections on 127.0.0.1, reads the hello
    /// (UTF-8 "driverName\ndriverID\ntargetIP") and then answers each request frame with one reply
    /// frame. On the stream the hello and every frame are preceded by their length, 4 bytes high
    /// byte first (as OscilloscopeBase.Communication.ScopeComMgr writes them). All connections
    /// share one controller.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Controller controller = new Controller();
        private readonly TextWriter log;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// Listens on 127.0.0.1:port from here on; port 0 takes any free port.
        /// </summary>
        public StandInServer(int port) : this(port, null)
        {
        }

        /// <summary>
        /// As above; each answered request is written as one line to log (may be null).
        /// </summary>
        public StandInServer(int port, TextWriter log)
        {
            this.log = log == null ? null : TextWriter.Synchronized(log);
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>
        /// Value of bit device deviceNo at sample index: toggles every 4 samples, phase by device.
        /// </summary>
        public static bool BitSample(uint deviceNo, int index)
        {
            return ((deviceNo + (uint)(index / 4)) & 1) == 1;
        }

        /// <summary>
        /// Value of word/real device deviceNo at sample index: (deviceNo % 100) * 100 + index % 100.
        /// </summary>
        public static int ValueSample(uint deviceNo, int index)
        {
            return (int)(deviceNo % 100) * 100 + index % 100;
        }

        public void Dispose()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                foreach (TcpClient client in this.clients)
                    client.Close();
                this.clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (this.clients)
                    this.clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] hello = ReadBlock(stream);
                if (hello == null)
                    return;
                string[] names = Encoding.UTF8.GetString(hello).Split('\n');
                string who = string.Join(" ", names);

                byte[] request;
                while ((request = ReadBlock(stream)) != null)
                {
                    string line;
                    byte[] reply = this.controller.Handle(request, out line);
                    if (this.log != null)
                        this.log.WriteLine("[{0}] {1}", who, line);
                    WriteBlock(stream, reply);
                }
            }
            catch (Exception)
            {
                // Link lost or server stopped.
            }
            finally
            {
                lock (this.clients)
                    this.clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Returns null when the peer closed the link before the block started.
        /// </summary>
        private static byte[] ReadBlock(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            if (head == null)
                return null;
            byte[] data = ReadExactly(stream, (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3]);
            if (data == null)
                throw new IOException("Link closed inside a block.");
            return data;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(data, done, count - done);
                if (n == 0)
                    return null;
                done += n;
            }
            return data;
        }

        private static void WriteBlock(Stream stream, byte[] data)
        {
            byte[] block = new byte[4 + data.Length];
            block[0] = (byte)(data.Length >> 24);
            block[1] = (byte)(data.Length >> 16);
            block[2] = (byte)(data.Length >> 8);
            block[3] = (byte)data.Length;
            Array.Copy(data, 0, block, 4, data.Length);
            stream.Write(block, 0, block.Length);
        }
    }
}
