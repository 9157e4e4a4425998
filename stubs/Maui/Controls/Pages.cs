// Stand-in for Microsoft.Maui.Controls (headless, see README): application, pages, navigation and dialogs.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class AppThemeChangedEventArgs : EventArgs
    {
        public AppThemeChangedEventArgs(AppTheme appTheme) => RequestedTheme = appTheme;
        public AppTheme RequestedTheme { get; }
    }

    public class Application : Element, IApplication
    {
        Page _mainPage;
        internal readonly List<Page> ModalPages = new();

        public Application() => Current = this;

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (ReferenceEquals(_mainPage, value)) return;
                var old = _mainPage;
                if (old != null) { old.SendDisappearing(); RemoveLogicalChild(old); }
                _mainPage = value;
                if (value != null)
                {
                    AddLogicalChild(value);
                    UiLoop.Post(() => { if (ReferenceEquals(_mainPage, value) && ModalPages.Count == 0) value.SendAppearing(); });
                }
                OnPropertyChanged();
            }
        }

        public AppTheme UserAppTheme { get; set; }
        /// <summary>
        /// Always Light here, even after UserAppTheme is set; MAUI returns UserAppTheme when it is
        /// not Unspecified, and otherwise the platform's theme.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppTheme PlatformAppTheme => AppTheme.Light;
        /// <summary>
        /// Never raised in this stub, whereas MAUI raises it when the user or platform theme
        /// changes.
        /// </summary>
        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        public override IEnumerable<Element> GetVisualChildren()
        {
            var top = ModalPages.Count > 0 ? ModalPages[^1] : MainPage;
            return top == null ? Array.Empty<Element>() : new Element[] { top };
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) => Page = page;
        public Page Page { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) => Modal = modal;
        public Page Modal { get; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    internal sealed class NavigationImpl : INavigation
    {
        readonly NavigationPage _owner;
        NavigationImpl(NavigationPage owner) => _owner = owner;
        static readonly NavigationImpl Global = new(null);
        internal static NavigationImpl Create(NavigationPage owner) => new(owner);

        public static INavigation For(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is NavigationPage np) return np.NavigationCore;
            return Global;
        }

        NavigationPage Owner => _owner ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalPages.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> NavigationStack => _owner?.Stack.ToList() ?? new List<Page>();
        public void InsertPageBefore(Page page, Page before) => Owner.InsertPageBeforeCore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Task.FromResult(Owner.PopCore());
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) { Owner.PopToRootCore(); return Task.CompletedTask; }
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) { Owner.PushCore(page); return Task.CompletedTask; }
        public void RemovePage(Page page) => Owner.RemovePageCore(page);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            var app = App;
            var under = Overlays.CurrentPage;
            app.ModalPages.Add(page);
            app.AddLogicalChild(page);
            under?.SendDisappearing();
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var app = App;
            if (app.ModalPages.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = app.ModalPages[^1];
            app.ModalPages.RemoveAt(app.ModalPages.Count - 1);
            page.SendDisappearing();
            app.RemoveLogicalChild(page);
            Overlays.CurrentPage?.SendAppearing();
            return Task.FromResult(page);
        }
    }

    public class Page : VisualElement
    {
        bool _appeared;

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public bool HasAppeared => _appeared;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            SendLoaded(this);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            if (this is NavigationPage np) np.CurrentPage?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_appeared) return;
            if (this is NavigationPage np) np.CurrentPage?.SendDisappearing();
            _appeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual bool OnBackButtonPressed()
        {
            var app = Application.Current;
            if (app != null && app.ModalPages.Count > 0 && ReferenceEquals(app.ModalPages[^1], this))
            {
                Navigation.PopModalAsync();
                return true;
            }
            return false;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// The alert is queued in Overlays and never drawn; the task completes only when Answer or
        /// Overlays.Dismiss is called on that dialog.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel) =>
            Overlays.Show(new Dialog("alert", title, message, new[] { cancel }));

        /// <summary>
        /// Gives true only when the answer text equals accept, so a dismissal with null gives
        /// false, and so does an answer equal to cancel unless both texts are the same.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Overlays.Show(new Dialog("alert", title, message, new[] { accept, cancel })) == accept;

        public Task DisplayAlertAsync(string title, string message, string cancel) => DisplayAlert(title, message, cancel);
        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel) => DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>(buttons ?? Array.Empty<string>());
            if (destruction != null) all.Add(destruction);
            if (cancel != null) all.Add(cancel);
            return Overlays.Show(new Dialog("sheet", title, null, all));
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params string[] buttons) => DisplayActionSheet(title, cancel, destruction, buttons);

        /// <summary>
        /// maxLength and keyboard are ignored here, whereas MAUI limits the entry to maxLength
        /// characters and shows the given keyboard; the result is whatever Input holds when the
        /// accept text is answered.
        /// </summary>
        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            var dialog = new Dialog("prompt", title, message, new[] { accept, cancel }) { Input = initialValue, Placeholder = placeholder };
            var answer = await Overlays.Show(dialog);
            return answer == accept ? dialog.Input : null;
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((Element)b).SwapChild((Element)o, (Element)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> GetVisualChildren() => Content == null ? Array.Empty<Element>() : new Element[] { Content };
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new();
        internal readonly NavigationImpl NavigationCore;

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundProperty = BindableProperty.Create(nameof(BarBackground), typeof(Brush), typeof(NavigationPage), null);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), null);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Brush BarBackground { get => (Brush)GetValue(BarBackgroundProperty); set => SetValue(BarBackgroundProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public NavigationPage() => NavigationCore = NavigationImpl.Create(this);
        public NavigationPage(Page root) : this() => PushCore(root);

        public Page CurrentPage => Stack.Count > 0 ? Stack[^1] : null;
        public Page RootPage => Stack.Count > 0 ? Stack[0] : null;

        public Task PushAsync(Page page) => Navigation.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Navigation.PushAsync(page, animated);
        public Task<Page> PopAsync() => Navigation.PopAsync();
        public Task<Page> PopAsync(bool animated) => Navigation.PopAsync(animated);
        public Task PopToRootAsync() => Navigation.PopToRootAsync();

        public override IEnumerable<Element> GetVisualChildren() => CurrentPage == null ? Array.Empty<Element>() : new Element[] { CurrentPage };

        internal void PushCore(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // Only this stack is checked, so a page that already has another parent is accepted
            // here; MAUI throws this error for any page that has a parent.
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var old = CurrentPage;
            Stack.Add(page);
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
        }

        internal Page PopCore()
        {
            if (Stack.Count <= 1) return null;
            var page = Stack[^1];
            Stack.RemoveAt(Stack.Count - 1);
            page.SendDisappearing();
            RemoveLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return page;
        }

        internal void PopToRootCore()
        {
            if (Stack.Count <= 1) return;
            var top = Stack[^1];
            top.SendDisappearing();
            foreach (var p in Stack.Skip(1).ToList()) { Stack.Remove(p); RemoveLogicalChild(p); }
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(top));
        }

        /// <summary>
        /// No null or duplicate check here, so one page can sit in the stack twice; MAUI throws for
        /// a page already in the navigation stack.
        /// </summary>
        internal void InsertPageBeforeCore(Page page, Page before)
        {
            var index = Stack.IndexOf(before);
            if (index < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            Stack.Insert(index, page);
            AddLogicalChild(page);
        }

        /// <summary>
        /// A page that is not in the stack is ignored, and a page that is both current and root is
        /// left in place because PopCore returns at once; MAUI throws in both cases.
        /// </summary>
        internal void RemovePageCore(Page page)
        {
            if (ReferenceEquals(page, CurrentPage)) { PopCore(); return; }
            if (Stack.Remove(page)) RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (Stack.Count > 1) { PopCore(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    /// <summary>
    /// Only an attached NavBarIsVisible property is shown here, as a static class; MAUI's Shell is
    /// a Page that can be built and navigated.
    /// </summary>
    public static class Shell
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);
        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get; set; }
        public event EventHandler Clicked;
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class ToolbarItem : MenuItem { }
}

namespace Microsoft.Maui.Controls.Internals
{
    public sealed class Dialog
    {
        readonly TaskCompletionSource<string> _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Dialog(string kind, string title, string message, IReadOnlyList<string> buttons)
        {
            Kind = kind; Title = title; Message = message;
            Buttons = (buttons ?? Array.Empty<string>()).Where(b => b != null).ToList();
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string Input { get; set; }
        public string Placeholder { get; set; }
        public Task<string> Result => _tcs.Task;
        public bool IsOpen => !_tcs.Task.IsCompleted;

        public void Answer(string button)
        {
            Overlays.Remove(this);
            _tcs.TrySetResult(button);
        }
    }

    public static class Overlays
    {
        static readonly List<Dialog> _dialogs = new();
        static readonly List<Element> _popups = new();

        public static event Action Changed;

        public static IReadOnlyList<Dialog> Dialogs { get { lock (_dialogs) return _dialogs.ToList(); } }
        public static IReadOnlyList<Element> Popups { get { lock (_popups) return _popups.ToList(); } }

        public static Page CurrentPage
        {
            get
            {
                var app = Application.Current;
                if (app == null) return null;
                return app.ModalPages.Count > 0 ? app.ModalPages[^1] : app.MainPage;
            }
        }

        public static Task<string> Show(Dialog dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
            Changed?.Invoke();
            return dialog.Result;
        }

        public static Task<string> Show(string kind, string title, string message, IReadOnlyList<string> buttons, out Dialog dialog)
        {
            dialog = new Dialog(kind, title, message, buttons);
            return Show(dialog);
        }

        internal static void Remove(Dialog dialog)
        {
            bool removed;
            lock (_dialogs) removed = _dialogs.Remove(dialog);
            if (removed) Changed?.Invoke();
        }

        public static void Dismiss(Dialog dialog, string result = null) => dialog.Answer(result);

        public static void ShowPopup(Element popup)
        {
            lock (_popups) { if (_popups.Contains(popup)) return; _popups.Add(popup); }
            popup.ApplyStyles();
            VisualElement.SendLoaded(popup);
            Changed?.Invoke();
        }

        public static void ClosePopup(Element popup)
        {
            bool removed;
            lock (_popups) removed = _popups.Remove(popup);
            if (removed) Changed?.Invoke();
        }

        internal static void Reset()
        {
            lock (_dialogs) _dialogs.Clear();
            lock (_popups) _popups.Clear();
        }
    }
}
