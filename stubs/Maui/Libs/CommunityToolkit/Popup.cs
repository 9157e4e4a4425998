// Stand-in for CommunityToolkit.Maui (headless, see README): Popup, ShowPopupAsync and the popup event args; shown through Overlays.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls.Internals;

namespace CommunityToolkit.Maui.Core
{
    public class PopupOpenedEventArgs : EventArgs
    {
    }

    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object? result) => Result = result;

        public object? Result { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) => ((Element)b).SwapChild((Element)o, (Element)n));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        TaskCompletionSource<object?>? _result;

        public event EventHandler<PopupOpenedEventArgs>? Opened;
        public event EventHandler<PopupClosedEventArgs>? Closed;

        public View? Content
        {
            get => (View?)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        internal Task<object?> Show()
        {
            var result = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _result = result;
            Overlays.ShowPopup(this);
            Opened?.Invoke(this, new PopupOpenedEventArgs());
            return result.Task;
        }

        public Task CloseAsync(object? result = null, CancellationToken token = default)
        {
            var pending = _result;
            if (pending is null)
                return Task.CompletedTask;
            _result = null;
            Overlays.ClosePopup(this);
            Closed?.Invoke(this, new PopupClosedEventArgs(result));
            pending.TrySetResult(result);
            return Task.CompletedTask;
        }
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// The page and token are ignored and the popup is shown on the shared overlay layer,
        /// whereas the toolkit shows it over the given page.
        /// </summary>
        public static Task<object?> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default) => popup.Show();
    }
}
