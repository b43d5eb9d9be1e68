using System.Text.RegularExpressions;

namespace Agilent.B1500.Instrumentation.Bus
{
    public class GpibInterface
    {
        private readonly string interfaceName;

        public GpibInterface(string interfaceName)
        {
            this.interfaceName = interfaceName;
        }

        /// <summary>
        /// The SICL name of a VISA-style name such as GPIB0, or null for any other name.
        /// </summary>
        public string RetrieveSiclName()
        {
            return Regex.IsMatch(interfaceName, "^GPIB[0-9]+$", RegexOptions.IgnoreCase) ? interfaceName.ToLowerInvariant() : null;
        }
    }
}
