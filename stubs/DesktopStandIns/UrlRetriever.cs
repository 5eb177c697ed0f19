// Stand-in for the browsers as Windows UI Automation reads them: the open pages are the lines of
// browserUrls.txt in the program's ClarifyPCIFor8x8 application-data folder, each a browser name
// (chrome, edge or firefox), a space and the URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utility
{
    public class UrlRetriever : IUrlRetriever
    {
        public (bool isSupported, List<string> urls) GetChromeUrls() => (false, ReadUrls("chrome"));

        public (bool isSupported, List<string> urls) GetEdgeUrls() => (false, ReadUrls("edge"));

        public (bool isSupported, List<string> urls) GetFirefoxURLs() => (false, ReadUrls("firefox"));

        /// <summary>
        /// Read anew on each call; no file gives no URLs.
        /// </summary>
        private static List<string> ReadUrls(string browser)
        {
            string fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ClarifyPCIFor8x8", "browserUrls.txt");
            if (!File.Exists(fileName))
            {
                return new List<string>();
            }

            return File.ReadAllLines(fileName)
                .Select(line => line.Trim().Split(new[] { ' ' }, 2))
                .Where(parts => parts.Length == 2 && parts[0].Equals(browser, StringComparison.OrdinalIgnoreCase))
                .Select(parts => parts[1].Trim())
                .ToList();
        }
    }
}
