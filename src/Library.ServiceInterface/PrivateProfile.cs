namespace Agilent.B1500.Library.ServiceInterface
{
    /// <summary>
    /// Marks a module kept in the user's own profile.
    /// </summary>
    public class PrivateProfile
    {
    }
}
