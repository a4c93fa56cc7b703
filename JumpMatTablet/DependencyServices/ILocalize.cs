using System.Globalization;

namespace JumpMatTablet.DependencyServices
{
    /// <summary>
    /// Gives the platform's current culture for resource look-ups.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
