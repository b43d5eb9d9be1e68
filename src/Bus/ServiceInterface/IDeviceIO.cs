/*
 * Device session contract: clear, write command strings, read replies split by ListSeparator, and
 * close.
 */
namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    public interface IDeviceIO
    {
        string ListSeparator { get; set; }

        void Clear();

        void Write(string command);

        string[] ReadListAsStringArray();

        void Close();
    }
}
