using galnotix.ViewModels;

namespace galnotix.Views;

public partial class StoragePage : ContentPage
{
    bool _wasShown;

    public StoragePage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // при возврате со страницы товаров обновляем количество товаров (первую загрузку делает конструктор StorageViewModel)
        if (_wasShown)
            (BindingContext as StorageViewModel)?.ReloadData();
        _wasShown = true;
    }
}
