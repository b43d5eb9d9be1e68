/*
 * Model intrinsics for the B1500A mainframe: the *IDN? reply type and a model name check accepting
 * only "B1500A".
 */
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics
{
    public class IdnQR : IdnQR488_2
    {
    }

    public class MainFrameModelName : ModelName
    {
        public MainFrameModelName(string name) : base(name, "B1500A")
        {
        }
    }
}
