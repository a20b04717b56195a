// Stands in for the Android platform: Android.Hardware.Usb, the host side of USB requests to stand-in devices.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Java.Nio;

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        public static readonly UsbManager Instance = new UsbManager();

        // Keyed by device name; attached and detached from other threads.
        public IDictionary<string, UsbDevice> DeviceList { get; } = new ConcurrentDictionary<string, UsbDevice>();

        // Granted to the devices the app's device filter names, as Android grants them when the
        // app is the one started for that device.
        public bool HasPermission(UsbDevice device)
        {
            string filter = Path.Combine(AppContext.BaseDirectory, "Resources", "xml", "device_filter.xml");
            return System.IO.File.Exists(filter) && XDocument.Load(filter).Descendants("usb-device")
                .Any(d => (string)d.Attribute("product-id") == device.ProductId.ToString());
        }

        // Null for a device that is gone or not permitted, as on Android.
        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            if (device == null || !DeviceList.Values.Contains(device) || !HasPermission(device))
                return null;
            return new UsbDeviceConnection();
        }
    }

    public class UsbDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly UsbInterface intf;

        // transfer(isRead, buffer, length) runs one request on the device; false when it failed.
        internal UsbDevice(int productId, Func<bool, byte[], int, bool> transfer)
        {
            ProductId = productId;
            intf = new UsbInterface(new UsbEndpoint(true, transfer), new UsbEndpoint(false, transfer));
        }

        public int ProductId { get; }

        public UsbInterface GetInterface(int index)
        {
            if (index != 0)
                throw new IndexOutOfRangeException("The device has one interface.");
            return intf;
        }
    }

    // Endpoint 0 reads from the device, endpoint 1 writes to it.
    public class UsbInterface : Java.Lang.Object
    {
        private readonly UsbEndpoint[] endpoints;

        internal UsbInterface(params UsbEndpoint[] endpoints)
        {
            this.endpoints = endpoints;
        }

        public UsbEndpoint GetEndpoint(int index)
        {
            return endpoints[index];
        }
    }

    public class UsbEndpoint : Java.Lang.Object
    {
        internal readonly bool IsRead;
        internal readonly Func<bool, byte[], int, bool> Transfer;

        internal UsbEndpoint(bool isRead, Func<bool, byte[], int, bool> transfer)
        {
            IsRead = isRead;
            Transfer = transfer;
        }
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        private readonly Queue<UsbRequest> queued = new Queue<UsbRequest>();
        private bool closed;

        internal UsbDeviceConnection()
        {
        }

        public bool ClaimInterface(UsbInterface intf, bool force)
        {
            return !closed;
        }

        public bool ReleaseInterface(UsbInterface intf)
        {
            return !closed;
        }

        public void Close()
        {
            lock (queued)
            {
                closed = true;
                queued.Clear();
            }
        }

        // Runs the oldest queued request on the device and returns it; null when nothing is
        // queued, the connection is closed or the device is gone.
        public UsbRequest RequestWait()
        {
            UsbRequest request;
            lock (queued)
            {
                if (closed || queued.Count == 0)
                    return null;
                request = queued.Dequeue();
            }
            return request.Endpoint.Transfer(request.Endpoint.IsRead, request.Buffer.Bytes, request.Length) ? request : null;
        }

        // Drops a request that is still queued.
        internal void Cancel(UsbRequest request)
        {
            lock (queued)
            {
                UsbRequest[] rest = queued.Where(r => r != request).ToArray();
                queued.Clear();
                foreach (UsbRequest r in rest)
                    queued.Enqueue(r);
            }
        }

        internal void Enqueue(UsbRequest request)
        {
            lock (queued)
            {
                if (!closed)
                    queued.Enqueue(request);
            }
        }
    }

    public class UsbRequest : Java.Lang.Object
    {
        private UsbDeviceConnection connection;

        internal UsbEndpoint Endpoint;
        internal ByteBuffer Buffer;
        internal int Length;

        public bool Initialize(UsbDeviceConnection connection, UsbEndpoint endpoint)
        {
            this.connection = connection;
            Endpoint = endpoint;
            return true;
        }

        public bool Queue(ByteBuffer buffer, int length)
        {
            Buffer = buffer;
            Length = Math.Min(length, buffer.Bytes.Length);
            connection.Enqueue(this);
            return true;
        }

        // Frees the request; one still queued is dropped from its connection.
        public void Close()
        {
            connection?.Cancel(this);
            connection = null;
        }
    }
}
