using System;
using System.Net.Http;
using System.Threading.Tasks;
using JumpMatTablet.DependencyServices;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// Looks the jump mat's name up in the dispatch list (a CSV file of name, type rows) downloaded
    /// from the given url.
    /// </summary>
    public class VerifyHardwareService : IVerifyHardwareService
    {
        private static readonly TimeSpan DOWNLOAD_TIMEOUT = TimeSpan.FromSeconds(10);

        public async Task<VERIFICATION_STATE> Verify(string url, string deviceName)
        {
            try
            {
                // The text screen waits for the download before it takes the next command.
                using (var client = new HttpClient { Timeout = DOWNLOAD_TIMEOUT })
                using (TextScreen.Platform.Loop.Busy())
                {
                    return LookUp(await client.GetStringAsync(url), deviceName);
                }
            }
            catch (HttpRequestException)
            {
                return VERIFICATION_STATE.ERROR_NO_NETWORK;
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its timeout as a cancellation.
                return VERIFICATION_STATE.ERROR_NO_NETWORK;
            }
            catch (Exception)
            {
                return VERIFICATION_STATE.ERROR_EXCEPTION;
            }
        }

        private static VERIFICATION_STATE LookUp(string dispatch_list, string deviceName)
        {
            foreach (string line in dispatch_list.Split('\n'))
            {
                string[] cells = line.Split(',');
                if (cells.Length > 1 && 0 == string.Compare(cells[0].Trim(), deviceName, StringComparison.OrdinalIgnoreCase))
                {
                    switch (cells[1].Trim().ToLowerInvariant())
                    {
                        case "single": return VERIFICATION_STATE.SUCCESS_TYPE_SINGLE;
                        case "team": return VERIFICATION_STATE.SUCCESS_TYPE_TEAM;
                        case "unlimited": return VERIFICATION_STATE.SUCCESS_TYPE_UNLIMITED;
                        default: return VERIFICATION_STATE.ERROR_EXCEPTION;
                    }
                }
            }
            return VERIFICATION_STATE.ERROR_NO_ENTRY;
        }
    }
}
