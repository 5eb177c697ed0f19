namespace PCIComplianceMonitoring
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	using System.Threading;
	using log4net;

	/// <summary>
	/// Requests a pause while any listed process is running. When window titles are given, one of
	/// those processes must also have a main window title containing one of them.
	/// </summary>
	public class ProcessMonitor: IControlMonitor
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private const string ExecutableExtension = ".exe";
		private readonly List<string> _processNames;
		private readonly List<string> _windowTitles;
		private bool _watchingTitles;

		public ProcessMonitor(List<string> processNames, List<string> windowTitles = null)
		{
			// Process.GetProcessesByName expects names without ".exe". Replace removes every
			// occurrence of ".exe", so "a.exe.exe" becomes "a".
			_processNames = processNames.Select(p => p.Replace(ExecutableExtension, string.Empty)).ToList();
			// Titles are upper-cased here, and the window title is upper-cased when checked, so
			// the match ignores case.
			_windowTitles = windowTitles?.Select(t => t.ToUpper()).ToList();
			// A null or empty title list means the check looks at process presence alone.
			_watchingTitles = _windowTitles?.Any() ?? false;

			if (!_watchingTitles)
			{
				Logger.Info("Montioring for Processes: " + string.Join(", ", processNames.Select(p => "'" + p + "'")));
			}
			else
			{
				Logger.Info("Montioring for Processes: " + string.Join(", ", processNames.Select(p => "'" + p + "'")) + " with Window Titles: " + string.Join(",", _windowTitles.Select(p => "'" + p + "'")));
			}

		}

		public RecordingAction GetRequiredAction(CancellationToken token)
		{
			var action = RecordingAction.None;
			List<Process> processes = null;
			try
			{
				processes = _processNames.SelectMany(p => Process.GetProcessesByName(p)).ToList();
				if(!_watchingTitles)
				{
					action = processes.Any() ? RecordingAction.Pause : RecordingAction.None;
				}
				else
				{
					action = processes.Any(p => _windowTitles.Any(t => p.MainWindowTitle.ToUpper().Contains(t))) 
						? RecordingAction.Pause : RecordingAction.None;
				}

			}
			catch (Exception ex)
			{
				Logger.Error("Exception monitoring processes", ex);
			}
			finally
			{
				// Each pass gets new Process objects, so their handles are released here.
				processes?.ForEach(p => p.Dispose());
			}

			return action;
		}

		/// <summary>
		/// This monitor keeps no state between passes.
		/// </summary>
		public void ResetState()
		{
		}
	}

}
