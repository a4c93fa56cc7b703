using System.Threading.Tasks;
using JumpMatTablet.DependencyServices;
using Xamarin.Forms;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// The share sheet belongs to the host: this one prints what it is given.
    /// </summary>
    public class ShareService : IShareService
    {
        public Task Show(string title, string message, string filePath, Rectangle anchor)
        {
            TextScreen.Platform.Print("share: " + title + " | " + message + " | " + filePath);
            return Task.CompletedTask;
        }
    }
}
