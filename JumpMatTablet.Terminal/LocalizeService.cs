using System.Globalization;
using JumpMatTablet.DependencyServices;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// The culture for resource look-ups: the process's current UI culture.
    /// </summary>
    public class LocalizeService : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
