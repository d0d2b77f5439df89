/*
 * Returns as the process exit code whether Windows Update lists any updates that are neither
 * installed nor hidden: 0 for none, 1 for some, and 3 when the search throws.
 */
using System;
using WUApiLib;

namespace update_status_windows
{
    class WindowsStatusUpdate
    {
        public static int CheckForUpdates()
        {
            // see https://learn.microsoft.com/en-us/windows/win32/api/wuapi/
            UpdateSession session = new UpdateSession();
            IUpdateSearcher searcher = session.CreateUpdateSearcher();
            // With Online off, the search uses update data already on the machine rather than
            // contacting the update server.
            searcher.Online = false;
            try
            {
                ISearchResult result = searcher.Search("IsInstalled=0 And IsHidden=0");
                if (result.Updates.Count == 0)
                {
                    return 0; // No updates found
                }
                else if (result.Updates.Count > 0)
                {
                    return 1; // Updates pending
                }
                else
                {
                    return 3; // Not sure
                }
            }
            catch (Exception)
            {
                // Only exceptions from the search and the count read reach this catch, because the
                // session and searcher are created before the try.
                return 3; // Not sure
            }
        }
        static int Main(string[] args)
        {
            return CheckForUpdates();
        }

    }
}
