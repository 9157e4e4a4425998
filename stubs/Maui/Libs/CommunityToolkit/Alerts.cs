// Stand-in for CommunityToolkit.Maui (headless, see README): DisplaySnackbar as an Overlays dialog of kind "snackbar" that expires.
using Microsoft.Maui.Controls.Internals;

namespace CommunityToolkit.Maui.Alerts
{
    public static class SnackbarVisualElementExtension
    {
        public static Task DisplaySnackbar(this VisualElement visualElement, string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null)
        {
            var answer = Overlays.Show("snackbar", null, message, new[] { actionButtonText }, out var dialog);
            if (action is not null)
                answer.ContinueWith(t => { if (t.Result == actionButtonText) UiLoop.Post(action); });
            Task.Delay(duration ?? TimeSpan.FromSeconds(3)).ContinueWith(_ => UiLoop.Post(() => Overlays.Dismiss(dialog)));
            return Task.CompletedTask;
        }
    }
}
