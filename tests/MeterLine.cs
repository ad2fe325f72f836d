using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SimpleDosimeter.Tests
{
    /// <summary>
    /// The meter's end of the line: a pseudo-terminal (socat) that the program opens as its COM
    /// port, keeping what the program sends. Mono opens it with the modem-line shim of
    /// stubs/ptymodem.c, which the test settings preload.
    /// </summary>
    sealed class MeterLine : IDisposable
    {
        public const string PortName = "COM9";
        readonly string sentFile = Path.GetTempFileName();
        readonly Process socat;

        public MeterLine()
        {
            // A link left by a killed socat would point at another terminal.
            File.Delete(PortName);
            socat = Process.Start(new ProcessStartInfo("socat", $"-u pty,raw,echo=0,link={PortName} CREATE:{sentFile}") { UseShellExecute = false });
            while (!File.Exists(PortName))
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// What the program sent, read once it has closed the port.
        /// </summary>
        public string Sent()
        {
            socat.WaitForExit(5000);
            return File.ReadAllText(sentFile);
        }

        public void Dispose()
        {
            if (!socat.HasExited)
            {
                socat.Kill();
            }
            File.Delete(sentFile);
        }
    }
}
