/*
 * Declares the zero cancel as per-SMU items, indexed from 0 to Count minus 1, with run control
 * over the whole set; each item holds its own target, a choice of integration time and status
 * flags, and can be applied, omitted or cleared on its own.
 */
using System.Threading;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// Zero-current offset cancel of the SMUs, run in the background.
    /// </summary>
    public interface ISmuZeroCancel
    {
        int Count { get; }
        ISmuZeroCancelItem this[int index] { get; }
        bool Measuring { get; }
        AutoResetEvent StateChanged { get; }
        ISmuZeroCancelItem[] ToArray();
        ISmuZeroCancelItem[] GetAvailableItems();
        void Clear();
        void Clear(IDescriptor target);
        bool Measure();
        void Abort();
        void ThrowRuntimeException();
    }

    /// <summary>
    /// The offset cancel of one SMU.
    /// </summary>
    public interface ISmuZeroCancelItem
    {
        IDescriptor Target { get; }
        bool Applied { get; }
        /// <summary>
        /// Subjected is the one settable flag of an item; Applied and Failed are read-only.
        /// </summary>
        bool Subjected { get; set; }
        bool Failed { get; }
        IDescriptor IntegTime { get; set; }
        IDescriptorSet IntegTimes { get; }
        void Abort();
        void Apply();
        void Omit();
        void Clear();
    }
}
