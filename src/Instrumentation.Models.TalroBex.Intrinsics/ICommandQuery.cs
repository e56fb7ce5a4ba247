namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    // Named in the library's using aliases only; nothing of them is used.

    /// <summary>
    /// A command the instrument answers.
    /// </summary>
    public interface ICommandQuery
    {
    }

    /// <summary>
    /// The instrument's constant values.
    /// </summary>
    public static class Constants
    {
    }

    /// <summary>
    /// The format of the instrument's replies.
    /// </summary>
    public class ResponseFormat
    {
    }
}
