// Stands in for the USB optical power meter (product id 62880): a plain device stand-in that answers the app's USB requests.
using System;
using System.Text;
using System.Threading;
using Android.Content;

namespace Android.Hardware.Usb
{
    // Each read gets, about every 30 ms, a 64-byte frame with the wavelength code (0 = 850,
    // 1 = 1310, 2 = 1490, 3 = 1550) in byte 3 and six ASCII characters of the reading in bytes
    // 5 to 10; each write sets the wavelength code from its byte 3.
    public static class PowerMeterStandIn
    {
        private const int ProductId = 62880;
        private const string DeviceName = "/dev/bus/usb/001/002";
        private const int ReadPaceMs = 30;

        private static readonly object sync = new object();
        private static UsbDevice device;
        private static string reading = "";
        private static int wavelengthCode;

        public static int WavelengthCode
        {
            get { lock (sync) return wavelengthCode; }
            set { lock (sync) wavelengthCode = value; }
        }

        public static void SetReading(string value)
        {
            lock (sync)
                reading = value;
        }

        // Plugs the meter in showing reading, and tells the app's receivers.
        public static void Attach(string value)
        {
            Detach();
            SetReading(value);
            UsbDevice attached = null;
            attached = new UsbDevice(ProductId, (isRead, buffer, length) => Transfer(attached, isRead, buffer, length));
            lock (sync)
                device = attached;
            UsbManager.Instance.DeviceList[DeviceName] = attached;
            Broadcast(UsbManager.ActionUsbDeviceAttached, attached);
        }

        public static void Detach()
        {
            UsbDevice detached;
            lock (sync)
            {
                detached = device;
                device = null;
            }
            if (detached == null)
                return;
            UsbManager.Instance.DeviceList.Remove(DeviceName);
            Broadcast(UsbManager.ActionUsbDeviceDetached, detached);
        }

        private static void Broadcast(string action, UsbDevice about)
        {
            Intent intent = new Intent(action);
            intent.PutExtra(UsbManager.ExtraDevice, about);
            Android.App.Application.Context.SendBroadcast(intent);
        }

        // A request to a meter that has been unplugged fails.
        private static bool Transfer(UsbDevice from, bool isRead, byte[] buffer, int length)
        {
            if (isRead)
                Thread.Sleep(ReadPaceMs);
            lock (sync)
            {
                if (from != device || length < 11)
                    return false;
                if (isRead)
                {
                    Array.Clear(buffer, 0, length);
                    buffer[3] = (byte)wavelengthCode;
                    Encoding.ASCII.GetBytes(reading.PadRight(6).Substring(0, 6), 0, 6, buffer, 5);
                }
                else
                {
                    wavelengthCode = buffer[3];
                }
                return true;
            }
        }
    }
}
