namespace PCIComplianceMonitoring
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using log4net;
	using Utility;
	using Utility.Strings;

	/// <summary>
	/// Checks Chrome, then Edge, then Firefox, and keeps pause and resume state for each browser
	/// separately.
	/// </summary>
	public class UrlMonitor: IControlMonitor
	{

		private class BrowserState
		{
			public bool Paused { get; set; }

			public string PreviousUrl { get; set; }
		}

		private enum Browsers
		{
			Chrome,
			Edge,
			Firefox
		}

		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly List<string> _resumeUrls;
		private readonly List<string> _pauseUrls;
		private readonly IUrlRetriever _urlRetriever;
		private Dictionary<Browsers, BrowserState> _browserStates;
		/// <summary>
		/// Chosen once in the constructor. If resume URLs are configured, leaving a pause needs one
		/// of them. Otherwise the pause ends as soon as no pause URL is open.
		/// </summary>
		private readonly Func<Browsers, List<string>, (bool Paused, bool ResetAction)> _pausedCheck;
		private readonly object _stateLock = new object();
		

		public UrlMonitor(List<string> resumeUrls, List<string> pauseUrls, IUrlRetriever urlRetriever)
		{
			_resumeUrls = FormatUrls(resumeUrls);
			_pauseUrls = FormatUrls(pauseUrls);

			Logger.InfoFormat("Urls to Resume on {0}", string.Join(", ", resumeUrls));
			Logger.InfoFormat("Urls to Pause on {0}", string.Join(", ", pauseUrls));

			_pausedCheck = resumeUrls.Any() ? new Func<Browsers, List<string>, (bool, bool)>(IsBrowserPausedRequiresASpecificResume)
											: new Func<Browsers, List<string>, (bool, bool)>(IsBrowserPausedNoSpecificResumeRequired);

			_urlRetriever = urlRetriever;
			ResetState();
		}

		/// <summary>
		/// A null list becomes empty. Each entry is normalised, so blank entries turn into empty
		/// strings that never match.
		/// </summary>
		private List<string> FormatUrls(List<string> urls)
		{
			urls = urls ?? new List<string>();
			var formattedUrls = new List<string>();
			formattedUrls.AddRange(urls.Select(FormatUrl));

			return formattedUrls;
		}

		private string FormatUrl(string url)
		{
			url = url?.Trim();
			if (string.IsNullOrWhiteSpace(url))
			{
				return string.Empty;
			}

			var httpIndex = url.IndexOf("http://", StringComparison.OrdinalIgnoreCase);
			if (httpIndex != -1)
			{
				url = url.Remove(httpIndex, "http://".Length);
			}

			var httpsIndex = url.IndexOf("https://", StringComparison.OrdinalIgnoreCase);
			if (httpsIndex != -1)
			{
				url = url.Remove(httpsIndex, "https://".Length);
			}

			if (!string.IsNullOrWhiteSpace(url) && url.LastIndexOf('/') == url.Length - 1)
			{
				url = url.Remove(url.Length - 1);
			}

			return url;
		}

		public void ResetState()
		{
			lock (_stateLock)
			{
				_browserStates = new Dictionary<Browsers, BrowserState>
				{
					{Browsers.Firefox,new BrowserState()},
					{Browsers.Chrome,new BrowserState()},
					{Browsers.Edge, new BrowserState()}
				};
			}
		}

		public RecordingAction GetRequiredAction(CancellationToken token)
		{
			lock (_stateLock)
			{
				// Starts as Pause. It ends as None unless a browser reports paused or one of the
				// open flags gives NoChangeRequired.
				var action = RecordingAction.Pause;
				var paused = false;
				var actionReset = false;

				if (!token.IsCancellationRequested)
				{
					Logger.Debug($"Checking Chrome for Pause/Resume URLs. Statemachine = PAUSED: {(_browserStates[Browsers.Chrome].Paused ? "YES" : "NO")}");
					var (ChromeOpen, ChromeUrls) = _urlRetriever.GetChromeUrls();
					// When the first tuple value is true, this browser's URLs are not checked on
					// this pass and the result becomes NoChangeRequired.
					if (ChromeOpen)
					{
						action = RecordingAction.NoChangeRequired;
					}
					else
					{
						(paused, actionReset) = _pausedCheck(Browsers.Chrome, ChromeUrls);
					}
				}

				// Later browsers are checked only while nothing has yet reported a pause or a
				// resume, so the first browser with a result decides the pass.
				if (!token.IsCancellationRequested && action != RecordingAction.None && !paused && !actionReset)
				{
					Logger.Debug($"Checking MS Edge for Pause/Resume URLs. Statemachine = PAUSED: {(_browserStates[Browsers.Edge].Paused ? "YES" : "NO")}");
					var (EdgeOpen, EdgeUrls) = _urlRetriever.GetEdgeUrls();
					if (EdgeOpen)
					{
						action = RecordingAction.NoChangeRequired;
					}
					else
					{
						(paused, actionReset) = _pausedCheck(Browsers.Edge, EdgeUrls);
					}
				}

				if (!token.IsCancellationRequested && action != RecordingAction.None && !paused && !actionReset)
				{
					Logger.Debug($"Checking Firefox for Pause/Resume URLs. Statemachine = PAUSED: {(_browserStates[Browsers.Firefox].Paused ? "YES" : "NO")}");
					var (FirefoxOpen, FirefoxUrls) = _urlRetriever.GetFirefoxURLs();
					if (FirefoxOpen)
					{
						action = RecordingAction.NoChangeRequired;
					}
					else
					{
						(paused, actionReset) = _pausedCheck(Browsers.Firefox, FirefoxUrls);
					}
				}

				// A resume forces None even when an earlier browser set NoChangeRequired. For
				// example, a resume seen in Firefox after Chrome gave NoChangeRequired still
				// returns None.
				if (!paused && (action != RecordingAction.NoChangeRequired || actionReset))
				{
					action = RecordingAction.None;
				}

				return action;
			}
		}

		private (bool Paused, bool ResetAction) IsBrowserPausedRequiresASpecificResume(Browsers browser, List<string> urls)
		{
			urls = FormatUrls(urls);
			var paused = _browserStates[browser].Paused;
			var previousUrl = _browserStates[browser].PreviousUrl;
			var resultPaused = paused;
			var resetAction = false;
			foreach (var url in urls)
			{
				// A URL equal to the one that last changed this browser's state is skipped.
				// Without this, the same page would flip the state again on every pass.
				if (!ValidUrl(url) || previousUrl == url) continue;
				if (paused)
				{
					if (IsResuming(url))
					{
						_browserStates[browser].PreviousUrl = url;
						resultPaused = false;
						resetAction = true;
						Logger.InfoFormat("The url {0} has been detected in {1} so a resume is required", url, browser);
						break;
					}
					else
					{
						Logger.InfoFormat($"A new URL in {browser} has been detected ({url}), but is not a RESUME URL. So staying PAUSEd");
					}
				}
				else if (IsPaused(url))
				{
					_browserStates[browser].PreviousUrl = url;
					resultPaused = true;
					Logger.InfoFormat("The url {0} has been detected in {1} and requires a pause", url, browser);
					break;
				}
			}

			// Once paused, the state stays paused on later passes until a resume URL appears, even
			// after the pause page is closed.
			_browserStates[browser].Paused = resultPaused;
			return (resultPaused, resetAction);
		}

		private (bool Paused, bool ResetAction) IsBrowserPausedNoSpecificResumeRequired(Browsers browser, List<string> urlsFoundInBrowser)
		{
			urlsFoundInBrowser = FormatUrls(urlsFoundInBrowser);
			var pausedForBrowser = false;
			foreach (var urlInBrowser in urlsFoundInBrowser)
			{
				if (ValidUrl(urlInBrowser) && IsPaused(urlInBrowser))
				{
					Logger.InfoFormat("The url {0} has been detected in {1} and requires a pause", urlInBrowser, browser);
					_browserStates[browser].Paused = true;
					_browserStates[browser].PreviousUrl = urlInBrowser;
					pausedForBrowser = true;
					break;
				}
			}

			if(!pausedForBrowser)
			{
				//Not Paused
				_browserStates[browser].Paused = false;
				_browserStates[browser].PreviousUrl = null;
			}

			return (pausedForBrowser, false);
		}

		private const string HttpsPrefix = "https://";

		private bool ValidUrl(string urlInBrowser)
		{
			var result = !string.IsNullOrWhiteSpace(urlInBrowser?.Trim()) && urlInBrowser.IndexOf('.') != -1 &&
			             !urlInBrowser.EndsWith(".", StringComparison.Ordinal) &&
			             !urlInBrowser.StartsWith(".", StringComparison.Ordinal);
			if (result)
			{
				try
				{
					new Uri(HttpsPrefix + urlInBrowser, UriKind.Absolute);
				}
				catch (Exception ex)
				{
					Logger.Debug($"Supplied url from browser ({urlInBrowser}) is not a valid URI", ex);
					result = false;
				}
			}

			return result;
		}

		private bool IsPaused(string browserUrl)
		{
			var pause = _pauseUrls.Any(pauseUrl => DoesThisUrlExistAsPartOfTheOther(pauseUrl, browserUrl));

			// An exact match with a resume URL stops this URL from causing a pause, even when it
			// contains a pause URL.
			var notAResumeUrl = _resumeUrls.All(u => browserUrl != u);

			return pause && notAResumeUrl;
		}

		private static bool DoesThisUrlExistAsPartOfTheOther(string urlToCheck, string browserUrl)
		{
			// Without this check, an empty configured URL would match every address, because
			// IndexOf of an empty string returns 0.
			if (string.IsNullOrWhiteSpace(urlToCheck) || string.IsNullOrWhiteSpace(browserUrl))
			{
				return false;
			}
			
			var result = browserUrl.IndexOf(urlToCheck, StringComparison.OrdinalIgnoreCase) >= 0;
			if (!result)
			{
				//then try without the www
				var checkAgainstUrl = (urlToCheck.StartsWith("www.")) ? urlToCheck.SafeSubstring(4, urlToCheck.Length) : urlToCheck;
				result = browserUrl.IndexOf(checkAgainstUrl, StringComparison.OrdinalIgnoreCase) >= 0;
			}

			return result;
		}

		private bool IsResuming(string browserUrl)
		{
			var resume = _resumeUrls.Any(resumeUrl => DoesThisUrlExistAsPartOfTheOther(resumeUrl, browserUrl));

			//not pausing
			var notAPauseUrl = _pauseUrls.All(u => browserUrl != u);

			return resume && notAPauseUrl;
		}


		
	}
}
