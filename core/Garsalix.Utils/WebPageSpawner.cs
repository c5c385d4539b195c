using System;
using System.Diagnostics;
using Garsalix.Utils.Interfaces;

namespace Garsalix.Utils
{
    public static class WebPageSpawner
    {
        private static ILog Log = Garsalix.Utils.Log.For(typeof(WebPageSpawner));

        /// <summary>
        /// Opens the address with the system's default handler, usually the web browser. A failure
        /// is logged, never thrown.
        /// </summary>
        public static void SpawnWebpage(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.ErrorMessage(string.Format("Unable to open the address \"{0}\"", url), ex);
            }
        }
    }
}
