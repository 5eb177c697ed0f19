/*
 * Declares per-browser URL lookups, each returning whether the browser is supported alongside its
 * URLs.
 */
using System.Collections.Generic;

namespace Utility
{
    public interface IUrlRetriever
    {
        (bool isSupported, List<string> urls) GetChromeUrls();
        (bool isSupported, List<string> urls) GetEdgeUrls();
        (bool isSupported, List<string> urls) GetFirefoxURLs();
    }
}
