using System;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The thermometer of an accessory, as a host logger polls it: every Interval it reads the
    /// channels into an array and records them in Format.
    /// </summary>
    public interface IThermometerControl
    {
        int Channels { get; }
        /// <summary>
        /// Any channel can be read.
        /// </summary>
        bool Enabled();
        /// <summary>
        /// The channel, numbered from 1, can be read.
        /// </summary>
        bool Enabled(int channel);
        /// <summary>
        /// Reads the channels into temperatures, first channel first, in degrees Celsius.
        /// </summary>
        void GetTemperature(double[] temperatures, TimeSpan timeout);
        TimeSpan Interval { get; }
        string Format { get; }
        /// <summary>
        /// The logger should be polling.
        /// </summary>
        bool DoINeedStart { get; }
        event EventHandler ActiveChanged;
    }
}
