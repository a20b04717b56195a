// Stands in for the Wi-Fi devices on 127.0.0.1: starts the ones named on the command line, then reads typed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Devices
{
    static class Program
    {
        const string Usage = "usage: Devices [pa250 PICTURE.jpg [--port 8080]] [pa255b PICTURE.jpg] [tcpcam PICTURE.jpg] [meter READING]\n"
            + "typed lines: capture | reading X | drop (meter closes its reading connection) | quit";

        public static int Main(string[] args)
        {
            var devices = new List<Device>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string kind = args[i];
                    string value = args[++i];
                    if (kind == "pa250")
                    {
                        int port = 8080;
                        if (i + 2 < args.Length && args[i + 1] == "--port")
                        {
                            port = int.Parse(args[i + 2]);
                            i += 2;
                        }
                        devices.Add(new Pa250Camera(File.ReadAllBytes(value), port));
                        Console.WriteLine("pa250: http://127.0.0.1:" + port + "/640x480");
                    }
                    else if (kind == "pa255b")
                    {
                        devices.Add(new Pa255bCamera(File.ReadAllBytes(value)));
                        Console.WriteLine("pa255b: control on TCP 127.0.0.1:5556, frames to the caller's UDP port 5003");
                    }
                    else if (kind == "tcpcam")
                    {
                        devices.Add(new TcpCamera(File.ReadAllBytes(value)));
                        Console.WriteLine("tcpcam: control on TCP 127.0.0.1:5556, frames on TCP 127.0.0.1:5003");
                    }
                    else if (kind == "meter")
                    {
                        devices.Add(new PowerMeter(value));
                        Console.WriteLine("meter: readings on TCP 127.0.0.1:5000, wavelength commands on TCP 127.0.0.1:5001");
                    }
                    else
                        throw new ArgumentException("unknown device " + kind);
                }
                if (devices.Count == 0)
                    throw new ArgumentException("no device named");
                foreach (Device device in devices)
                    device.Start();
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException
                || e is IOException || e is System.Net.Sockets.SocketException)
            {
                Console.Error.WriteLine(e.Message + "\n" + Usage);
                devices.ForEach(d => d.Stop());
                return 2;
            }

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length == 1 && words[0] == "capture")
                        devices.OfType<ControlCamera>().ToList().ForEach(c => c.Capture());
                    else if (words.Length == 2 && words[0] == "reading")
                        devices.OfType<PowerMeter>().ToList().ForEach(m => m.SetReading(words[1]));
                    else if (words.Length == 1 && words[0] == "drop")
                        devices.OfType<PowerMeter>().ToList().ForEach(m => m.CloseReadings());
                    else if (words.Length > 0)
                        Console.WriteLine(Usage);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // With no terminal (started in the background) serve until killed.
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            devices.ForEach(d => d.Stop());
            return 0;
        }
    }
}
