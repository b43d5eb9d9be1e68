/*
 * Model intrinsics for the 4155C and 4156C mainframes: the *IDN? reply type and a model name check
 * accepting either.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics
{
    public class IdnQR : IdnQR488_2
    {
    }

    public class MainFrameModelName : ModelName
    {
        public MainFrameModelName(string name) : base(name, "4155C", "4156C")
        {
        }
    }
}
