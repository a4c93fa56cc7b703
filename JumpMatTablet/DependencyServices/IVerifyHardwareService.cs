using System.Threading.Tasks;

namespace JumpMatTablet.DependencyServices
{
    /// <summary>
    /// Looks the jump mat's name up in the dispatch list downloaded from the given url.
    /// </summary>
    public interface IVerifyHardwareService
    {
        Task<VERIFICATION_STATE> Verify(string url, string deviceName);
    }

    public enum VERIFICATION_STATE
    {
        SUCCESS_TYPE_SINGLE,
        SUCCESS_TYPE_TEAM,
        SUCCESS_TYPE_UNLIMITED,
        ERROR,
        ERROR_NO_ENTRY,
        ERROR_NO_NETWORK,
        ERROR_EXCEPTION
    }
}
