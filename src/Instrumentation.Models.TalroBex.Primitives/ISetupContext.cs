namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// What every setup works through: the control unit and the unit configuration.
    /// </summary>
    public interface ISetupContext
    {
        IControlUnitIO Cuio { get; }
        UnitConfiguration Configuration { get; }
        /// <summary>
        /// The ports left biased by measurements, last retained last.
        /// </summary>
        ChannelUnitPortCollection Retention { get; }
    }
}
