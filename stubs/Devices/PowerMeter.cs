// Stands in for the Wi-Fi power meter (UPM100): 64-byte reading frames on TCP 5000, wavelength commands on TCP 5001.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class PowerMeter : Device
    {
        const int FrameInterval = 50;
        readonly int readingPort;
        readonly int commandPort;
        volatile string reading;
        volatile int wavelength;

        // reading: up to six characters, such as "-20.00" or "--.--"; wavelength code 0..3 = 850, 1310, 1490, 1550 nm.
        public PowerMeter(string reading, int wavelength = 1, int readingPort = 5000, int commandPort = 5001)
        {
            SetReading(reading);
            this.wavelength = wavelength;
            this.readingPort = readingPort;
            this.commandPort = commandPort;
        }

        public int Wavelength
        {
            get { return wavelength; }
        }

        public void SetReading(string reading)
        {
            if (reading == null || reading.Length > 6)
                throw new ArgumentException("a reading has at most six characters: " + reading);
            this.reading = reading.PadLeft(6);
        }

        // Closes the reading connections, as a meter switched off does.
        public void CloseReadings()
        {
            CloseClients(readingPort);
        }

        public override void Start()
        {
            Listen(readingPort, ServeReadings);
            Listen(commandPort, ServeCommands);
        }

        void ServeReadings(Socket client)
        {
            while (!stopped)
            {
                var frame = new byte[64];
                frame[3] = (byte)wavelength;
                Encoding.ASCII.GetBytes(reading, 0, 6, frame, 5);
                client.Send(frame);
                Thread.Sleep(FrameInterval);
            }
        }

        // Each 64-byte frame received sets the wavelength code from its byte 3.
        void ServeCommands(Socket client)
        {
            var frame = new byte[64];
            int filled = 0;
            int n;
            while ((n = client.Receive(frame, filled, 64 - filled, SocketFlags.None)) > 0)
            {
                filled += n;
                if (filled < 64)
                    continue;
                filled = 0;
                wavelength = frame[3];
                Console.WriteLine("meter: wavelength code " + wavelength);
            }
        }
    }
}
