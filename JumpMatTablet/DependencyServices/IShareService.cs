using System.Threading.Tasks;
using Xamarin.Forms;

namespace JumpMatTablet.DependencyServices
{
    /// <summary>
    /// Hands a file to the platform's share sheet, anchored at the given screen rectangle.
    /// </summary>
    public interface IShareService
    {
        Task Show(string title, string message, string filePath, Rectangle anchor);
    }
}
