namespace PCIComplianceMonitoring
{
	using System.Threading;

	/// <summary>
	/// A polling source of recording actions. Returning None lets the next monitor in the list
	/// decide.
	/// </summary>
	public interface IControlMonitor
	{
		RecordingAction GetRequiredAction(CancellationToken token);
		void ResetState();
	}
}
