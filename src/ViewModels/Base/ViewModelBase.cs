/*
 * Base view model. Set assigns a field and raises PropertyChanged with the caller's property name
 * only when the value differs under EqualityComparer<T>.Default, and returns whether it changed. A
 * static helper checks connectivity and alerts the user on the main thread when offline.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace galnotix.ViewModels.Base;

public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private bool _IsLoading;
    public bool IsLoading
    {
        get => _IsLoading;
        set => Set(ref _IsLoading, value);
    }

    public static bool CheckInternetConnection()
    {
        // Any state other than Internet, such as ConstrainedInternet, counts as offline.
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet) return true;
        ShowNoInternetAlert();
        return false;
    }

    /// <summary>
    /// The alert is fire-and-forget: the caller returns before it is shown.
    /// </summary>
    public static void ShowNoInternetAlert() =>
        MainThread.BeginInvokeOnMainThread(async () =>
            await Application.Current.MainPage.DisplayAlert("Ошибка", "Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз", "OK"));
}
