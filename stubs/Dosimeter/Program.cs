// Stand-in for the Bluetooth dosimeter, a device that can't be had here. socat runs it on the far
// end of a pseudo-terminal that the program opens as its COM port (stdin and stdout are the line).
// It registers itself as Windows does when such a meter is paired, takes the program's commands,
// plays a samples file once after the first "R" and sends its battery level every few seconds.
// Usage: Dosimeter.exe <port> <device name> <Bluetooth address> <battery level> <samples file>
using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Dosimeter
{
    public static class Program
    {
        static readonly Stream output = Console.OpenStandardOutput();
        static int batteryLevel;
        static int range = 1;

        static void Main(string[] args)
        {
            var address = args[2].ToUpperInvariant();
            batteryLevel = int.Parse(args[3]);
            var samples = File.ReadAllLines(args[4]);
            Register(args[0], args[1], address);

            // A meter keeps talking: the program closes a port that sends no line for about 20 s.
            new Thread(() =>
            {
                while (true)
                {
                    Send("L," + batteryLevel);
                    Thread.Sleep(3000);
                }
            }) { IsBackground = true }.Start();

            var input = Console.OpenStandardInput();
            var command = new StringBuilder();
            var played = false;
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                // The program writes one character at a time; a command ends with CR LF.
                if (b != '\n')
                {
                    if (b != '\r')
                    {
                        command.Append((char)b);
                    }
                    continue;
                }
                var line = command.ToString();
                command.Clear();
                Console.Error.WriteLine("Dosimeter received " + line);
                if (line == "R")
                {
                    Send("R," + range);
                    if (!played)
                    {
                        played = true;
                        new Thread(() => Play(samples)) { IsBackground = true }.Start();
                    }
                }
                else if (line.StartsWith("R,") && int.TryParse(line.Substring(2), out var newRange))
                {
                    range = newRange;
                    Send(line);
                }
                // "A,", "B,", "F,", "S," and "C" are taken without an answer.
            }
        }

        /// <summary>
        /// The keys Windows writes when such a meter is paired: a Bluetooth serial port under Enum
        /// and the device's name, NUL-padded bytes, under BTHPORT.
        /// </summary>
        public static void Register(string port, string name, string address)
        {
            var instance = @"SYSTEM\CurrentControlSet\Enum\BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0002\7&" + address.GetHashCode().ToString("X8") + "&0&" + address + "_C00000000";
            using (var key = Registry.LocalMachine.CreateSubKey(instance))
            {
                key.SetValue("FriendlyName", "Standard Serial over Bluetooth link (" + port + ")");
                key.SetValue("Class", "Ports");
            }
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices\" + address))
            {
                key.SetValue("Name", Encoding.ASCII.GetBytes(name.PadRight(248, '\0')), RegistryValueKind.Binary);
            }
        }

        /// <summary>
        /// Sends each line of the samples file once, about one a millisecond. An "L,n" line
        /// also becomes the level sent from then on.
        /// </summary>
        static void Play(string[] samples)
        {
            foreach (var line in samples)
            {
                if (line.StartsWith("L,"))
                {
                    batteryLevel = int.Parse(line.Substring(2));
                }
                Send(line);
                Thread.Sleep(1);
            }
        }

        static void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            lock (output)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }
    }
}
