using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A pulse generator unit. Its outputs 1 and 2 answer on the channels ten times the unit's
    /// channel plus the output, such as 91 and 92 in slot 9.
    /// </summary>
    public class Spgu : ChannelUnit
    {
        public const int OutputCount = 2;

        public Spgu(Channel channel, ModuleSlot slot, string model, string revision) : base(channel, slot, model, revision)
        {
        }

        public Channel Output(int output)
        {
            if (output < 1 || output > OutputCount) { throw new ArgumentOutOfRangeException(nameof(output), output, "No such output."); }
            return Channel.Decode(Channel.Code * 10 + output);
        }
    }
}
