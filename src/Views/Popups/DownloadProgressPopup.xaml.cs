/*
 * Popup with a progress bar and status label that callers can update from any thread through
 * UpdateProgress.
 */
namespace galnotix.Views.Popups;

public partial class DownloadProgressPopup : global::CommunityToolkit.Maui.Views.Popup
{
	public DownloadProgressPopup()
	{
		InitializeComponent();
	}

	public void UpdateProgress(double progress, string statusText)
	{
		// UI controls must be set on the main thread, so the update is queued there instead of
		// running on the caller's thread.
		global::Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
		{
			try
			{
				// Out-of-range values are clamped: 1.2 shows as 1 and -0.5 as 0.
				DownloadProgressBar.Progress = global::System.Math.Clamp(progress, 0d, 1d);
				ProgressStatusLabel.Text = statusText;
			}
			catch
			{
			}
		});
	}
}
