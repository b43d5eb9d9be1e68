/*
 * Opens a SICL session for one GPIB device address and exposes it through IDeviceIO as string
 * writes and separator-split reads. The constructor opens the session and keeps its id, which each
 * later call uses until Close. Every SICL return code passes through Check, which turns a non-zero
 * code into a GpibGenericException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Bus
{
    /// <summary>
    /// A SICL device session on a GPIB address.
    /// </summary>
    public class GpibSiclWrapper : IDeviceIO
    {
        [DllImport("sicl32")]
        private static extern int iopen(string address);

        [DllImport("sicl32")]
        private static extern int igeterrno();

        [DllImport("sicl32")]
        private static extern int iclear(int id);

        [DllImport("sicl32")]
        private static extern int iwrite(int id, byte[] buffer, uint length, int end, out uint actual);

        [DllImport("sicl32")]
        private static extern int iread(int id, byte[] buffer, uint size, out int reason, out uint actual);

        [DllImport("sicl32")]
        private static extern int iclose(int id);

        private readonly string interfaceName;
        private readonly int deviceAddress;
        private readonly int id;

        public GpibSiclWrapper(string siclInterface, int deviceAddress)
        {
            interfaceName = siclInterface;
            this.deviceAddress = deviceAddress;
            // The SICL address joins interface and device as "interface,address", for example
            // "gpib0,17". A zero id means the open failed, so the error number is fetched
            // separately.
            id = iopen(siclInterface + "," + deviceAddress);
            if (id == 0)
            {
                Check("iopen", igeterrno());
            }
        }

        public string ListSeparator { get; set; }

        public void Clear()
        {
            Check("iclear", iclear(id));
        }

        public void Write(string command)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(command);
            uint actual;
            Check("iwrite", iwrite(id, buffer, (uint)buffer.Length, 1, out actual));
        }

        public string[] ReadListAsStringArray()
        {
            byte[] buffer = new byte[4096];
            int reason;
            uint actual;
            // This is a single read of at most 4096 bytes; actual holds the count received, so
            // only that prefix is decoded.
            Check("iread", iread(id, buffer, (uint)buffer.Length, out reason, out actual));
            string reply = Encoding.ASCII.GetString(buffer, 0, (int)actual).TrimEnd('\r', '\n');
            // Trailing CR and LF are trimmed before splitting, so a reply "a,b,c,d\n" with
            // ListSeparator "," gives four fields.
            return reply.Split(new string[] { ListSeparator }, StringSplitOptions.None);
        }

        public void Close()
        {
            Check("iclose", iclose(id));
        }

        private void Check(string call, int error)
        {
            if (error != 0)
            {
                throw new GpibGenericException(interfaceName, deviceAddress, call + " error " + error);
            }
        }
    }
}
