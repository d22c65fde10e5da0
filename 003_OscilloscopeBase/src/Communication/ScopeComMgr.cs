using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;

namespace OscilloscopeBase.Communication
{
    /// <summary>
    /// One link to the controller through the communication manager, which listens on
    /// 127.0.0.1:ComMgrServerPort. The target IP is only named to the manager; nothing connects to
    /// it from here. SendReq opens the link when it is closed. On each new connection the hello
    /// names the driver, driver ID and target IP (UTF-8 "driverName\ndriverID\ntargetIP"); then each
    /// request frame goes out and each reply frame comes back whole. On the TCP stream the hello and
    /// every frame are preceded by their length, 4 bytes high byte first.
    /// </summary>
    public class ScopeComMgr
    {
        /// <summary>
        /// How long GetResp waits for a reply (and SendReq for the send) before it throws.
        /// </summary>
        private const int TimeoutMs = 3000;

        private readonly string driverName;
        private readonly string driverID;
        private readonly string targetIP;

        private TcpClient client = null;
        private NetworkStream stream = null;

        /// <summary>
        /// Port of the communication manager on 127.0.0.1, set from ComMgrServerPort.ComMgrPort.
        /// </summary>
        public static int ComMgrServerPort { get; set; }

        private ScopeComMgr(string driverName, string driverID, string targetIP)
        {
            this.driverName = driverName;
            this.driverID = driverID;
            this.targetIP = targetIP;
        }

        /// <summary>
        /// A blank driver name means "AS300"; a blank target IP or "0.0.0.0" means "127.0.0.1".
        /// The owner (may be null) is not used: the link shows no window.
        /// </summary>
        public static ScopeComMgr GetUsbVirtualComMgr(string driverName, string driverID, string targetIP, Window owner)
        {
            if (driverName == null || driverName.Trim().Length == 0)
                driverName = "AS300";
            if (targetIP == null || targetIP.Trim().Length == 0 || targetIP.Trim() == "0.0.0.0")
                targetIP = "127.0.0.1";

            return new ScopeComMgr(driverName, driverID ?? "", targetIP);
        }

        /// <summary>
        /// Sends one request frame, opening the link first if it is closed. A failed send closes
        /// the link.
        /// </summary>
        public void SendReq(byte[] request)
        {
            if (this.client == null)
                Open();

            try
            {
                WriteBlock(request);
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Blocks for one reply frame. Throws IOException on a timeout or a lost link, and then
        /// closes the link, so a caller that skips Close leaves nothing open.
        /// </summary>
        public byte[] GetResp()
        {
            if (this.stream == null)
                throw new IOException("The link to the communication manager is not open.");

            try
            {
                byte[] head = ReadExactly(4);
                int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];

                return ReadExactly(length);
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Closes (resets) the link; a second call does nothing.
        /// </summary>
        public void Close()
        {
            // A link is opened for every request: a reset (timeout 0) leaves no socket in TIME_WAIT
            // to use up the local ports, as the stream's graceful shutdown would.
            if (this.client != null)
                this.client.Client.Close(0);
            if (this.stream != null)
                this.stream.Dispose();
            if (this.client != null)
                this.client.Close();

            this.stream = null;
            this.client = null;
        }

        private void Open()
        {
            try
            {
                this.client = new TcpClient();
                this.client.ReceiveTimeout = TimeoutMs;
                this.client.SendTimeout = TimeoutMs;
                this.client.Connect(IPAddress.Loopback, ComMgrServerPort);
                this.stream = this.client.GetStream();

                WriteBlock(Encoding.UTF8.GetBytes(this.driverName + "\n" + this.driverID + "\n" + this.targetIP));
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        private void WriteBlock(byte[] data)
        {
            byte[] block = new byte[4 + data.Length];

            block[0] = (byte)(data.Length >> 24);
            block[1] = (byte)(data.Length >> 16);
            block[2] = (byte)(data.Length >> 8);
            block[3] = (byte)data.Length;
            Array.Copy(data, 0, block, 4, data.Length);

            this.stream.Write(block, 0, block.Length);
        }

        private byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            int done = 0;

            while (done < count)
            {
                int n = this.stream.Read(data, done, count - done);

                if (n == 0)
                    throw new IOException("The communication manager closed the link.");
                done += n;
            }

            return data;
        }
    }
}
