using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// The instrument stopped a versatile procedure of the test setup named; the instrument's
    /// error is the inner exception.
    /// </summary>
    public abstract class VersatileSetupException : SetupException
    {
        private string testSetupName;
        private GenericSetupException error;

        protected VersatileSetupException(string testSetupName, string message, GenericSetupException error)
            : base(testSetupName + ": " + message + " (" + error.Code + ": " + error.Message + ")")
        {
            this.testSetupName = testSetupName;
            this.error = error;
        }

        public string TestSetupName => testSetupName;
        public GenericSetupException Error => error;
    }

    /// <summary>
    /// A sweep stopped and must be run again.
    /// </summary>
    public class VersatileSweepAbortedException : VersatileSetupException
    {
        public VersatileSweepAbortedException(string testSetupName, GenericSetupException error) : base(testSetupName, "The sweep was aborted.", error)
        {
        }
    }

    /// <summary>
    /// A quasi-static C-V measurement had to be aborted.
    /// </summary>
    public class VersatileQscvAbortedException : VersatileSetupException
    {
        public VersatileQscvAbortedException(string testSetupName, GenericSetupException error) : base(testSetupName, "The QSCV measurement was aborted.", error)
        {
        }
    }

    /// <summary>
    /// A search measurement had to be aborted.
    /// </summary>
    public class VersatileSearchAbortedException : VersatileSetupException
    {
        public VersatileSearchAbortedException(string testSetupName, GenericSetupException error) : base(testSetupName, "The search was aborted.", error)
        {
        }
    }

    /// <summary>
    /// A sampling measurement had to be aborted.
    /// </summary>
    public class VersatileSamplingAbortedException : VersatileSetupException
    {
        public VersatileSamplingAbortedException(string testSetupName, GenericSetupException error) : base(testSetupName, "The sampling was aborted.", error)
        {
        }
    }

    /// <summary>
    /// The instrument refused a command of the procedure: Index, counted from 1, and Instruction
    /// name the command issued last.
    /// </summary>
    public class VersatileGenericSetupException : VersatileSetupException
    {
        private int index;
        private string instruction;

        public VersatileGenericSetupException(string testSetupName, int index, string instruction, GenericSetupException error)
            : base(testSetupName, "Command " + index + " (" + instruction + ") failed.", error)
        {
            this.index = index;
            this.instruction = instruction;
        }

        public int Index => index;
        public string Instruction => instruction;
    }
}
