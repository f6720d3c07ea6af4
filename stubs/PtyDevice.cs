// Stand-in for the device on a serial cable (RS232): a small program that opens a pseudo-terminal,
// links the program's end as /dev/ttyUSB<N> (the first free N) so that SerialPort.GetPortNames
// lists it, prints that name, and answers every request through DeviceStandIn. It keeps a
// descriptor of the program's end open, so the link stays usable while the program closes and
// reopens its port at each baud change. Runs until it is killed.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Burn
{
    static class PtyDevice
    {
        [DllImport("libc", SetLastError = true)]
        static extern int posix_openpt(int flags);
        [DllImport("libc")]
        static extern int grantpt(int fd);
        [DllImport("libc")]
        static extern int unlockpt(int fd);
        [DllImport("libc")]
        static extern IntPtr ptsname(int fd);
        [DllImport("libc")]
        static extern int open(string path, int flags);
        [DllImport("libc")]
        static extern int symlink(string target, string link);
        [DllImport("libc")]
        static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")]
        static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;

        static int Main()
        {
            int Master = posix_openpt(O_RDWR | O_NOCTTY);
            if (Master < 0 || grantpt(Master) != 0 || unlockpt(Master) != 0)
            {
                Console.Error.WriteLine("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
                return 1;
            }
            string Slave = Marshal.PtrToStringAnsi(ptsname(Master));
            int Held = open(Slave, O_RDWR | O_NOCTTY);
            byte[] Termios = new byte[256];
            tcgetattr(Held, Termios);
            cfmakeraw(Termios);
            tcsetattr(Held, 0, Termios);
            int N = 0;
            while (symlink(Slave, "/dev/ttyUSB" + N) != 0)
                N++;
            Console.WriteLine("/dev/ttyUSB" + N);

            DeviceStandIn Device = new DeviceStandIn();
            List<byte> Received = new List<byte>();
            byte[] Buffer = new byte[4096];
            while (true)
            {
                int Count = (int)read(Master, Buffer, (IntPtr)Buffer.Length);
                if (Count <= 0)
                {
                    System.Threading.Thread.Sleep(10);
                    continue;
                }
                Received.AddRange(new ArraySegment<byte>(Buffer, 0, Count));
                int Length;
                while ((Length = DeviceStandIn.FrameLength(Received)) > 0 && Length <= Received.Count)
                {
                    byte[] Reply = Device.Answer(Received.GetRange(0, Length).ToArray());
                    Received.RemoveRange(0, Length);
                    if (Reply != null)
                        write(Master, Reply, (IntPtr)Reply.Length);
                }
            }
        }
    }
}
