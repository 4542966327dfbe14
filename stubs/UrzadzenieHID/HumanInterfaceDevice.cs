// Stand-in for the maker's UrzadzenieHID USB HID library, which cannot be had: the same calls over
// HidSharp. Connect opens the first HID device with the VID/PID; Write sends one output report
// (report ID 0); Read waits up to about half a second for one input report. An I/O error closes the
// device so that the caller reconnects.
using HidSharp;
using System;

namespace UrzadzenieHID
{
    public class HumanInterfaceDevice
    {
        const int DlugoscDanych = 64;
        const int CzasOczekiwaniaMs = 500;

        private int vendorId;
        private int productId;
        private HidDevice device;
        private HidStream stream;

        public HumanInterfaceDevice(int vendorId, int productId, string name)
        {
            this.vendorId = vendorId;
            this.productId = productId;
        }

        public bool Connect()
        {
            Close();
            try
            {
                device = DeviceList.Local.GetHidDeviceOrNull(vendorId, productId);
                if (device == null || !device.TryOpen(out stream))
                    return false;
                stream.ReadTimeout = CzasOczekiwaniaMs;
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        public bool IsConnected()
        {
            return stream != null;
        }

        public bool Write(byte[] data)
        {
            if (stream == null)
                return false;
            try
            {
                byte[] report = new byte[device.GetMaxOutputReportLength()];
                Array.Copy(data, 0, report, 1, Math.Min(data.Length, report.Length - 1));
                stream.Write(report);
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        public bool Read(out byte[] data)
        {
            data = null;
            if (stream == null)
                return false;
            try
            {
                byte[] report = stream.Read();
                data = new byte[DlugoscDanych];
                Array.Copy(report, 1, data, 0, Math.Min(DlugoscDanych, report.Length - 1));
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch
            {
                Close();
                return false;
            }
        }

        private void Close()
        {
            if (stream != null)
                stream.Dispose();
            stream = null;
        }
    }
}
