using System;
using System.Net.Http;
using System.Threading.Tasks;
using JumpMatTablet.DependencyServices;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// Looks the jump mat's name up in the dispatch list (a CSV file) downloaded from the given url.
    /// </summary>
    public class VerifyHardwareService : IVerifyHardwareService
    {
        private static readonly TimeSpan DOWNLOAD_TIMEOUT = TimeSpan.FromSeconds(10);

        public async Task<VERIFICATION_STATE> Verify(string url, string deviceName)
        {
            try
            {
                string dispatch_list;
                try
                {
                    using (var client = new HttpClient { Timeout = DOWNLOAD_TIMEOUT })
                    {
                        dispatch_list = await client.GetStringAsync(url);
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

                return LookUp(dispatch_list, deviceName);
            }
            catch (Exception)
            {
                return VERIFICATION_STATE.ERROR_EXCEPTION;
            }
        }

        /// <summary>
        /// Finds the row whose first column is the device name and answers by its type column
        /// (the column headed "type", else the second).
        /// </summary>
        private static VERIFICATION_STATE LookUp(string dispatch_list, string deviceName)
        {
            string[] lines = dispatch_list.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                return VERIFICATION_STATE.ERROR_EXCEPTION;
            }

            int type_column = Array.FindIndex(Cells(lines[0]), cell => cell.IndexOf("type", StringComparison.OrdinalIgnoreCase) >= 0);
            if (type_column < 1)
            {
                type_column = 1;
            }

            foreach (string line in lines)
            {
                string[] cells = Cells(line);
                if (0 != string.Compare(cells[0], deviceName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (cells.Length <= type_column)
                {
                    return VERIFICATION_STATE.ERROR_EXCEPTION;
                }
                switch (cells[type_column].ToLowerInvariant())
                {
                    case "single": return VERIFICATION_STATE.SUCCESS_TYPE_SINGLE;
                    case "team": return VERIFICATION_STATE.SUCCESS_TYPE_TEAM;
                    case "unlimited": return VERIFICATION_STATE.SUCCESS_TYPE_UNLIMITED;
                    default: return VERIFICATION_STATE.ERROR_EXCEPTION;
                }
            }

            return VERIFICATION_STATE.ERROR_NO_ENTRY;
        }

        private static string[] Cells(string line)
        {
            string[] cells = line.Split(',');
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = cells[i].Trim().Trim('"').Trim();
            }
            return cells;
        }
    }
}
