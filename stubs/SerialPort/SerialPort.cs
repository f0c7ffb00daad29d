// Stand-in for System.IO.Ports.SerialPort, compiled into JalriMex.AI so that FrmMain's
// SerialPort resolves to it. Mono's SerialPort never raises DataReceived, throws on
// ReceivedBytesThreshold and cannot open a pseudo-terminal (its DTR ioctl fails), and a
// pseudo-terminal (made by socat) is the serial line on this machine. Only the members the
// component uses: the device is opened with libc, set raw, read by a background thread, and
// DataReceived is raised when ReceivedBytesThreshold bytes are waiting.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace JalriMex.AI
{
    internal class SerialPort : IDisposable
    {
        private const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int close(int fd);

        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int action, byte[] termios);

        private readonly List<byte> received = new List<byte>();
        private int fd = -1;

        public string PortName { get; set; }
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Parity Parity { get; set; }
        public Handshake Handshake { get; set; }
        public Encoding Encoding { get; set; } = Encoding.ASCII;
        /// <summary>
        /// ReadTimeout and WriteTimeout are stored but never used here; the real class applies them
        /// to its reads and writes.
        /// </summary>
        public int ReadTimeout { get; set; } = -1;
        public int WriteTimeout { get; set; } = -1;
        public int ReceivedBytesThreshold { get; set; } = 1;

        public bool IsOpen => fd >= 0;

        public event SerialDataReceivedEventHandler DataReceived;

        /// <summary>Serial devices as Mono lists them, and the pseudo-terminals that stand for serial lines here.</summary>
        public static string[] GetPortNames()
        {
            var ports = new List<string>();
            foreach (var pattern in new[] { "ttyS*", "ttyUSB*", "ttyACM*" })
            {
                ports.AddRange(Directory.GetFiles("/dev", pattern));
            }
            if (Directory.Exists("/dev/pts"))
            {
                ports.AddRange(Directory.GetFiles("/dev/pts").Where(p => Path.GetFileName(p).All(char.IsDigit)));
            }
            return ports.ToArray();
        }

        public void Open()
        {
            // There is no check that the port is already open; the real Open throws
            // InvalidOperationException in that case.
            var handle = open(PortName, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (handle < 0)
            {
                throw new IOException($"{PortName}: errno {Marshal.GetLastWin32Error()}");
            }
            var termios = new byte[256];
            if (tcgetattr(handle, termios) == 0)
            {
                // Only raw mode is set: BaudRate, DataBits, Parity, StopBits and Handshake are
                // never applied to the device, whereas the real Open configures them.
                cfmakeraw(termios);
                tcsetattr(handle, 0, termios);
            }
            fd = handle;
            new Thread(() => Receive(handle)) { IsBackground = true, Name = "SerialPort " + PortName }.Start();
        }

        private void Receive(int handle)
        {
            var chunk = new byte[4096];
            var args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
            while (fd == handle)
            {
                var n = (int)read(handle, chunk, (IntPtr)chunk.Length);
                if (n <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                int waiting;
                lock (received)
                {
                    received.AddRange(chunk.Take(n));
                    waiting = received.Count;
                }
                if (waiting >= ReceivedBytesThreshold && fd == handle)
                {
                    DataReceived?.Invoke(this, args);
                }
            }
        }

        public string ReadExisting()
        {
            // This returns whatever is buffered even after Dispose; the real ReadExisting throws
            // InvalidOperationException on a closed port.
            lock (received)
            {
                var text = Encoding.GetString(received.ToArray());
                received.Clear();
                return text;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("The port is closed.");
            }
            var bytes = buffer.Skip(offset).Take(count).ToArray();
            if ((int)write(fd, bytes, (IntPtr)count) != count)
            {
                throw new IOException($"{PortName}: errno {Marshal.GetLastWin32Error()}");
            }
        }

        public void Dispose()
        {
            var handle = fd;
            fd = -1;
            if (handle >= 0)
            {
                close(handle);
            }
        }
    }
}
