/*
 * Exception for failed GPIB calls, whose message names the interface, device address and reason,
 * for example "GPIB error at gpib0,17: iclear error 5".
 */
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

namespace Agilent.B1500.Instrumentation.Bus
{
    public class GpibGenericException : GenericException
    {
        public GpibGenericException(string interfaceName, int deviceAddress, string reason)
            : base(string.Format("GPIB error at {0},{1}: {2}", interfaceName, deviceAddress, reason))
        {
        }
    }
}
