namespace PCIComplianceMonitoring
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Threading;
	using log4net;

	/// <summary>
	/// Handler signature shared by both the pause and the resume events; it carries no arguments.
	/// </summary>
	public delegate void PauseActiveRecordings();
	/// <summary>
	/// None means nothing requires a pause. NoChangeRequired means the current recording state is
	/// to be kept as it is.
	/// </summary>
	public enum RecordingAction
	{
		None,
		Pause,
		NoChangeRequired
	}

	public interface IAutoControlMonitor
	{
		event PauseActiveRecordings OnPauseActiveRecordings;
		event PauseActiveRecordings OnUnpauseActiveRecordings;
		void Run();
		void Stop();
		void Reset();
	}

	public class AutoControlMonitor: IAutoControlMonitor
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly List<IControlMonitor> _monitors;
		private Thread _thread;
		private MonitorState _state;
		private RecordingAction _lastAction;
		private readonly CancellationTokenSource _cancellationTokenSource;

		public event PauseActiveRecordings OnPauseActiveRecordings;
		public event PauseActiveRecordings OnUnpauseActiveRecordings;

		private readonly object _stateLock = new object();

		private enum MonitorState
		{
			Running,
			Stopping,
			Stopped
		}


		/// <summary>
		/// The list is held by reference, and Reset calls ResetState on every entry.
		/// </summary>
		public AutoControlMonitor(List<IControlMonitor> monitors)
		{
			_cancellationTokenSource = new CancellationTokenSource();
			_monitors = monitors;
			_lastAction = RecordingAction.None;
		}

		public void Run()
		{
			_thread = new Thread(Monitor);
			// The polling thread runs in a single-threaded apartment.
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Start();
		}

		private void Monitor()
		{
			// The state is read without the lock. Stop sets Stopping, and the loop then ends after
			// its current pass.
			while (_state == MonitorState.Running)
			{
				var newAction = RecordingAction.None;
				var oldAction = _lastAction;
				lock (_stateLock)
				{
					// The first monitor that returns something other than None decides the action,
					// so the order of the list sets priority.
					foreach (var monitor in _monitors)
					{
						newAction = monitor.GetRequiredAction(_cancellationTokenSource.Token);
						if (newAction != RecordingAction.None)
						{
							break;
						}
					}

					_lastAction = newAction;
				}

				// Pause fires only when the previous pass was None or NoChangeRequired. A run of
				// Pause results raises the event once, not on every pass.
				if ((oldAction == RecordingAction.None || oldAction == RecordingAction.NoChangeRequired)
					&& newAction != RecordingAction.None && newAction != RecordingAction.NoChangeRequired)
				{
					Logger.Debug($"Handle Action. Previous Action = {oldAction}. Next Action = {newAction}.");
					HandleAction(newAction);
				}
				else if (oldAction != RecordingAction.None && newAction == RecordingAction.None)
				{
					Logger.Debug($"Handle NO Action. Previous Action = {oldAction}. Next Action = {newAction}.");
					HandleNoAction(newAction);
				}
				else
				{
					Logger.Debug($"Did NOTHING. Previous Action = {oldAction}. Next Action = {newAction}.");
				}

				// Waits up to 250 ms between passes. Cancel wakes the wait at once, so Stop does
				// not sit out the full delay.
				_cancellationTokenSource.Token.WaitHandle.WaitOne(250);
			}
		}

		private void HandleNoAction(RecordingAction action)
		{
			switch (action)
			{
				case RecordingAction.None:
					UnpauseAction();
					break;
			}
		}

		private void UnpauseAction()
		{
			OnUnpauseActiveRecordings?.Invoke();
		}

		private void HandleAction(RecordingAction action)
		{
			switch (action)
			{
				case RecordingAction.Pause:
					PauseAction();
					break;
			}
		}

		private void PauseAction()
		{
			OnPauseActiveRecordings?.Invoke();
		}

		public void Stop()
		{
			Logger.Debug("Terminating AutoControlMonitor!");
			// Handlers are cleared first so that a pass finishing during shutdown raises no
			// events.
			OnPauseActiveRecordings = null;
			OnUnpauseActiveRecordings = null;
			// A monitor whose Run was never called has no thread to stop.
			if (_state == MonitorState.Running && _thread != null)
			{
				_state = MonitorState.Stopping;
				_cancellationTokenSource.Cancel();
				// Gives the loop up to 2 s to see the Stopping state before Abort is tried.
				_thread.Join(2000);
				if (_thread.IsAlive)
				{
					try
					{
						Logger.Debug("Thread blocked, attempting to kill");
						_thread.Abort();
					}
					catch (Exception)
					{
						Logger.Debug("Failed to kill thread");
					}
				}
				_state = MonitorState.Stopped;
			}
		}

		public void Reset()
		{
			// Has no effect unless the monitor is running. The lock keeps the reset from landing
			// in the middle of a polling pass.
			if (_state == MonitorState.Running)
			{
				lock (_stateLock)
				{
					_lastAction = RecordingAction.None;
					_monitors.ForEach(m => m.ResetState());
				}
			}
		}
	}
}
