/*
 * Backs a page that lists one branch's storage places in three groups and lets the user add, edit,
 * delete and open them. Every change takes the same path: check connectivity, collect input from a
 * popup or a confirmation, call BasisApiClient with the stored token and branch id, record the
 * outcome through ActionLogger, pause 200 ms, reload the list with ReloadDataAsync, then show a
 * result alert. ReloadDataAsync sorts the server items by savePlaceType into Vitrines, Warehouses
 * and Other. After an add or delete it fetches again, up to four times, until the total count
 * moves the expected way. Collection refills and the IsLoading flag are posted through the
 * application dispatcher.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels;
using galnotix.Models.Common;
using galnotix.ViewModels.Base;
using galnotix.Views;
using galnotix.Views.Popups;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;


namespace galnotix.ViewModels;


/// <summary>
/// Holds the token, the branch id, the three collections and two selections. Each command builds a
/// fresh BasisApiClient on every run instead of keeping one.
/// </summary>
public class StorageViewModel : ViewModelBase
{
    #region Fields

    /// <summary>
    /// Token for every BasisApiClient built here. The second constructor also copies it into
    /// ActionLogger.CurrentSessionToken.
    /// </summary>
    private string _ApiToken;
    /// <summary>
    /// Branch whose places are loaded and created, and passed to every log call. The second
    /// constructor rejects 0.
    /// </summary>
    private int _BranchId;
    /// <summary>
    /// Bound selection; both constructors reset it to null.
    /// </summary>
    private SavePlacesReponse.Item _SelectedVitrine;
    private SavePlacesReponse.Item _SelectedWarehouse;
    /// <summary>
    /// Items with savePlaceType 1. ReloadDataAsync refills this instance in place rather than
    /// assigning a new one.
    /// </summary>
    private ObservableCollection<SavePlacesReponse.Item> _Vitrines;
    /// <summary>
    /// Items with savePlaceType 2.
    /// </summary>
    private ObservableCollection<SavePlacesReponse.Item> _Warehouses;
    /// <summary>
    /// Items whose savePlaceType is null or 0. Only the parameterized constructor creates this
    /// collection.
    /// </summary>
    private ObservableCollection<SavePlacesReponse.Item> _Other;

    /// <summary>
    /// Backing fields for the commands. Each getter builds its Command on first access with ??= and
    /// returns that same instance afterwards.
    /// </summary>
    private ICommand _AddVitrine;
    private ICommand _AddWarehouse;
    private ICommand _RemoveVitrine;
    private ICommand _RemoveWarehouse;
    private ICommand _EditVitrine;
    private ICommand _EditWarehouse;
    private ICommand _AddOther;
    private ICommand _RemoveOther;
    private ICommand _EditOther;
    private ICommand _GoToDetails;
    private ICommand _ShowOptions;

    #endregion

    /// <summary>
    /// Creates empty Vitrines and Warehouses with no token or branch and loads nothing. Other stays
    /// null, and the null checks in ReloadDataAsync and UpdateCollection let a reload run anyway.
    /// </summary>
    public StorageViewModel()
    {
        Vitrines = new ObservableCollection<SavePlacesReponse.Item>();
        Warehouses = new ObservableCollection<SavePlacesReponse.Item>();

        SelectedVitrine = null;
        SelectedWarehouse = null;
    }
    /// <summary>
    /// Both parameters are optional, but a call with no arguments binds to the parameterless
    /// constructor above. A call that reaches here with an empty token or a branchId of 0 throws.
    /// </summary>
    public StorageViewModel(string ApiToken = "", int branchId = 0)
    {
        Vitrines = new ObservableCollection<SavePlacesReponse.Item>();
        Warehouses = new ObservableCollection<SavePlacesReponse.Item>();
        Other = new ObservableCollection<SavePlacesReponse.Item>();

        _ApiToken = ApiToken;
        _BranchId = branchId;

        // The fields are assigned before this check, but the throw aborts construction, so the
        // caller never gets the instance.
        if (String.IsNullOrEmpty(ApiToken) || branchId == 0)
            throw new Exception("Токен Api или branchId не может быть пустым");


        // Static assignment that overwrites whatever session token ActionLogger held before, so
        // later log calls from anywhere use this token.
        galnotix.Services.ActionLogger.CurrentSessionToken = ApiToken;
        // Starts the first load without awaiting it, so the constructor returns with empty
        // collections that fill in later. With the defaults this is a single fetch that also
        // writes a LogStorageEntered record.
        ReloadDataAsync();
        SelectedVitrine = null;
        SelectedWarehouse = null;
    }

    #region Properties

    /// <summary>
    /// The setter goes through ViewModelBase.Set. ReloadDataAsync never calls it; it refills the
    /// existing collection, so bindings keep the same instance.
    /// </summary>
    public ObservableCollection<SavePlacesReponse.Item> Vitrines
    {
        get => _Vitrines;
        set => Set(ref _Vitrines, value);
    }
    public ObservableCollection<SavePlacesReponse.Item> Warehouses
    {
        get => _Warehouses;
        set => Set(ref _Warehouses, value);
    }
    public ObservableCollection<SavePlacesReponse.Item> Other
    {
        get => _Other;
        set => Set(ref _Other, value);
    }
    public SavePlacesReponse.Item SelectedVitrine
    {
        get => _SelectedVitrine;
        set => Set(ref _SelectedVitrine, value);
    }
    public SavePlacesReponse.Item SelectedWarehouse
    {
        get => _SelectedWarehouse;
        set => Set(ref _SelectedWarehouse, value);
    }

    /// <summary>
    /// Expects the calling Page as the parameter, because the popup is shown on it; any other
    /// parameter does nothing. It opens AddStoragePopup with the current Warehouses list and mode
    /// 1. The popup's title, type and parent id go straight to AddSavePlace.
    /// </summary>
    public ICommand AddVitrine => _AddVitrine ??= new Command(async p =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (p is Page page)
        {
            // A popup closed without an AddStoragePopupResultModel falls through, and nothing is
            // sent.
            var result = await page.ShowPopupAsync(new AddStoragePopup(Warehouses?.ToList() ?? new List<SavePlacesReponse.Item>(), 1));
            if (result is AddStoragePopupResultModel outData)
            {
                try
                {
                    BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                    CommonResponse res = await client.AddSavePlace(this._BranchId, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId);
                    // Status "0" is the only value counted as success, both for this log entry and
                    // for the alert picked later.
                    bool success = res != null && res.status == "0";
                    // The new place's id is not known here, so 0 is logged. The error text is the
                    // returned status, or a no-reply note when the response is null.
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                    // A response with a failing status still triggers a reload and the error
                    // alert. Only a null response goes to the no-internet alert.
                    if (res != null)
                    {
                        await Task.Delay(200);
                        // expectedDelta 1 makes the reload keep fetching until the total count
                        // grows.
                        await ReloadDataAsync(1);
                        DisplayAlertOnAdd(page, res);
                    }
                    else
                    {
                        ViewModelBase.ShowNoInternetAlert();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the client or the logging is recorded as a failed
                    // creation and reported as a connection problem.
                    Console.WriteLine(ex.Message);
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Opens the detail page for a tapped place. Unlike the other commands, it does not check
    /// connectivity first. Parameters that are not an Item are ignored.
    /// </summary>
    public ICommand GoToDetails => _GoToDetails ??= new Command(async p =>
    {
        if (p != null)
        {
            if (p is galnotix.ApiClient.ApiModels.SavePlacesReponse.Item place)
            {
                try
                {
                    galnotix.Services.ActionLogger.LogStorageDetailsOpened(_BranchId, place.savePlaceId, place.savePlaceName, 0);
                    // Pushes onto the navigation stack of Application.Current.MainPage, not of the
                    // raising page. The new StorageDetailViewModel gets the place, this token and
                    // this branch.
                    await Application.Current.MainPage.Navigation.PushAsync(new StorageDetailPage { BindingContext = new StorageDetailViewModel(place, _ApiToken, _BranchId), Title = "Товары в " + place.savePlaceName });
                }
                catch (Exception ex)
                {
                    galnotix.Services.ActionLogger.LogError(ex, "StorageViewModel.GoToDetails");
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Action-sheet entry point for a place. The edit choice runs the same flow as the Edit
    /// commands, and the delete choice runs the same flow as the Remove commands. The outer try
    /// turns any failure in the sheet itself into the no-internet alert.
    /// </summary>
    public ICommand ShowOptions => _ShowOptions ??= new Command(async p =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (p != null)
        {
            var item = p as galnotix.ApiClient.ApiModels.SavePlacesReponse.Item;
            if (item != null)
            {
                try
                {
                    // Returns the text of the tapped button. Cancelling or dismissing gives a
                    // value that matches neither option, so nothing is sent.
                    string action = await Application.Current.MainPage.DisplayActionSheet("Выберите действие", "Отмена", null, "Изменить", "Удалить");

                    if (!string.IsNullOrEmpty(action))
                    {
                        // Declared once for both branches; each branch assigns it before reading
                        // it.
                        galnotix.ApiClient.ApiModels.CommonResponse response;

                        if (action == "Изменить")
                        {
                            var result = await Application.Current.MainPage.ShowPopupAsync(new EditStoragePopup(item));

                            if (result is AddStoragePopupResultModel res)
                            {
                                try
                                {
                                    BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                                    // Only the id, the new title and the new type are sent. The
                                    // parent id in the popup result is not passed on edits.
                                    response = await client.EditSavePlace(item.savePlaceId, res.Title, res.SavePlaceType);
                                    bool success = response != null && response.status == "0";
                                    galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, res.Title, res.SavePlaceType, success, success ? null : (response != null ? "Статус " + response.status : "Нет ответа"));

                                    await Task.Delay(200);
                                    // expectedDelta 0 means a single fetch, and isEntered false
                                    // keeps the reload from being logged as a page entry.
                                    await ReloadDataAsync(isEntered: false);
                                    DisplayAlertOnEdit(response);
                                }
                                catch (Exception ex)
                                {
                                    // res is still in scope because this try sits inside the
                                    // pattern match, so the real new title and type are logged.
                                    galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, res.Title, res.SavePlaceType, false, ex.Message);
                                    ViewModelBase.ShowNoInternetAlert();
                                }
                            }
                        }
                        else if (action == "Удалить")
                        {
                            try
                            {
                                // Declining the confirmation ends the command with no request, log
                                // entry or alert.
                                bool confirm = await Application.Current.MainPage.DisplayAlert("Удаление", $"Вы действительно хотите удалить {item.savePlaceName}?", "Да", "Нет");

                                if (confirm)
                                {
                                    BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                                    response = await client.DeleteSavePlace(item.savePlaceId);
                                    bool success = response != null && response.status == "0";
                                    galnotix.Services.ActionLogger.LogStorageDeleted(_BranchId, item.savePlaceId, item.savePlaceName, item.savePlaceType.GetValueOrDefault(), success, success ? null : (response != null ? "Статус " + response.status : "Нет ответа"));

                                    await Task.Delay(200);
                                    // expectedDelta -1 makes the reload keep fetching until the
                                    // total count drops.
                                    await ReloadDataAsync(-1);
                                    DisplayAlertOnRemove(response);
                                }
                            }
                            catch (Exception ex)
                            {
                                galnotix.Services.ActionLogger.LogStorageDeleted(_BranchId, item.savePlaceId, item.savePlaceName, item.savePlaceType.GetValueOrDefault(), false, ex.Message);
                                ViewModelBase.ShowNoInternetAlert();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Same flow as AddVitrine, but the popup opens in mode 2.
    /// </summary>
    public ICommand AddWarehouse => _AddWarehouse ??= new Command(async p =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (p is Page page)
        {
            var result = await page.ShowPopupAsync(new AddStoragePopup(Warehouses?.ToList() ?? new List<SavePlacesReponse.Item>(), 2));
            if (result is AddStoragePopupResultModel outData)
            {
                try
                {
                    BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                    CommonResponse res = await client.AddSavePlace(this._BranchId, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId);
                    bool success = res != null && res.status == "0";
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                    if (res != null)
                    {
                        await Task.Delay(200);
                        await ReloadDataAsync(1);
                        DisplayAlertOnAdd(page, res);
                    }
                    else
                    {
                        ViewModelBase.ShowNoInternetAlert();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Same flow again, with the popup opened in mode 0.
    /// </summary>
    public ICommand AddOther => _AddOther ??= new Command(async p =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (p is Page page)
        {
            var result = await page.ShowPopupAsync(new AddStoragePopup(Warehouses?.ToList() ?? new List<SavePlacesReponse.Item>(), 0));
            if (result is AddStoragePopupResultModel outData)
            {
                try
                {
                    BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                    CommonResponse res = await client.AddSavePlace(this._BranchId, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId);
                    bool success = res != null && res.status == "0";
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                    if (res != null)
                    {
                        await Task.Delay(200);
                        await ReloadDataAsync(1);
                        DisplayAlertOnAdd(page, res);
                    }
                    else
                    {
                        ViewModelBase.ShowNoInternetAlert();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    galnotix.Services.ActionLogger.LogStorageCreated(this._BranchId, 0, outData.Title, outData.SavePlaceType, outData.ParentSavePlaceId, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Asks for confirmation, deletes by savePlaceId, logs the result, then reloads expecting one
    /// item fewer. RemoveWarehouse and RemoveOther below have the same body, so each deletes
    /// whatever place it is given, whatever group it came from.
    /// </summary>
    public ICommand RemoveVitrine => _RemoveVitrine ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is SavePlacesReponse.Item place)
            {
                try
                {
                    if (await Application.Current.MainPage.DisplayAlert("Удаление", $"Вы действительно хотите удалить {place.savePlaceName}?", "Да", "Нет"))
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        CommonResponse res = await client.DeleteSavePlace(place.savePlaceId);
                        bool success = res != null && res.status == "0";
                        // GetValueOrDefault logs a null type as 0.
                        galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                        await Task.Delay(200);
                        // Example: with 6 places before the delete, the reload keeps fetching, up
                        // to four times and 400 ms apart, until it sees 5 or fewer.
                        await ReloadDataAsync(-1);
                        // The alert depends only on the delete response, even when the reload ran
                        // out of attempts without seeing the drop.
                        DisplayAlertOnRemove(res);
                    }
                }
                catch (Exception ex)
                {
                    galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });
    /// <summary>
    /// Same body as RemoveVitrine.
    /// </summary>
    public ICommand RemoveWarehouse => _RemoveWarehouse ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is SavePlacesReponse.Item place)
            {
                try
                {
                    if (await Application.Current.MainPage.DisplayAlert("Удаление", $"Вы действительно хотите удалить {place.savePlaceName}?", "Да", "Нет"))
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        CommonResponse res = await client.DeleteSavePlace(place.savePlaceId);
                        bool success = res != null && res.status == "0";
                        galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                        await Task.Delay(200);
                        await ReloadDataAsync(-1);
                        DisplayAlertOnRemove(res);
                    }
                }
                catch (Exception ex)
                {
                    galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });
    /// <summary>
    /// Same body as RemoveVitrine.
    /// </summary>
    public ICommand RemoveOther => _RemoveOther ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is SavePlacesReponse.Item place)
            {
                try
                {
                    if (await Application.Current.MainPage.DisplayAlert("Удаление", $"Вы действительно хотите удалить {place.savePlaceName}?", "Да", "Нет"))
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        CommonResponse res = await client.DeleteSavePlace(place.savePlaceId);
                        bool success = res != null && res.status == "0";
                        galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), success, success ? null : (res != null ? "Статус " + res.status : "Нет ответа"));
                        await Task.Delay(200);
                        await ReloadDataAsync(-1);
                        DisplayAlertOnRemove(res);
                    }
                }
                catch (Exception ex)
                {
                    galnotix.Services.ActionLogger.LogStorageDeleted(this._BranchId, place.savePlaceId, place.savePlaceName, place.savePlaceType.GetValueOrDefault(), false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });


    /// <summary>
    /// Shows EditStoragePopup on MainPage for the given item. If the popup returns an
    /// AddStoragePopupResultModel, its title and type are sent with the item's id, and the list is
    /// reloaded with one fetch that is not logged as an entry.
    /// </summary>
    public ICommand EditVitrine => _EditVitrine ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is galnotix.ApiClient.ApiModels.SavePlacesReponse.Item item)
            {
                try
                {
                    var result = await Application.Current.MainPage.ShowPopupAsync(new EditStoragePopup(item));

                    // Closing the popup without that result type ends the command with nothing
                    // sent or logged.
                    if (result is AddStoragePopupResultModel res)
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        galnotix.ApiClient.ApiModels.CommonResponse response = await client.EditSavePlace(item.savePlaceId, res.Title, res.SavePlaceType);
                        bool success = response != null && response.status == "0";
                        galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, res.Title, res.SavePlaceType, success, success ? null : (response != null ? "Статус " + response.status : "Нет ответа"));
                        await Task.Delay(200);
                        await ReloadDataAsync(isEntered: false);
                        DisplayAlertOnEdit(response);
                    }
                }
                catch (Exception ex)
                {
                    // The popup result is declared inside the try and is out of scope here, so a
                    // failure is logged with an empty new title and a fixed type of 1.
                    galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, "", 1, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Same flow as EditVitrine.
    /// </summary>
    public ICommand EditOther => _EditOther ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is galnotix.ApiClient.ApiModels.SavePlacesReponse.Item item)
            {
                try
                {
                    var result = await Application.Current.MainPage.ShowPopupAsync(new EditStoragePopup(item));

                    if (result is AddStoragePopupResultModel res)
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        galnotix.ApiClient.ApiModels.CommonResponse response = await client.EditSavePlace(item.savePlaceId, res.Title, res.SavePlaceType);
                        bool success = response != null && response.status == "0";
                        galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, res.Title, res.SavePlaceType, success, success ? null : (response != null ? "Статус " + response.status : "Нет ответа"));
                        await Task.Delay(200);
                        await ReloadDataAsync(isEntered: false);
                        DisplayAlertOnEdit(response);
                    }
                }
                catch (Exception ex)
                {
                    // Same fallback log entry, with a fixed type of 0.
                    galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, "", 0, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Same flow as EditVitrine.
    /// </summary>
    public ICommand EditWarehouse => _EditWarehouse ??= new Command(async o =>
    {
        if (!ViewModelBase.CheckInternetConnection())
            return;

        if (o != null)
        {
            if (o is galnotix.ApiClient.ApiModels.SavePlacesReponse.Item item)
            {
                try
                {
                    var result = await Application.Current.MainPage.ShowPopupAsync(new EditStoragePopup(item));

                    if (result is AddStoragePopupResultModel res)
                    {
                        BasisApiClient client = new BasisApiClient(true, this._ApiToken);
                        galnotix.ApiClient.ApiModels.CommonResponse response = await client.EditSavePlace(item.savePlaceId, res.Title, res.SavePlaceType);
                        bool success = response != null && response.status == "0";
                        galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, res.Title, res.SavePlaceType, success, success ? null : (response != null ? "Статус " + response.status : "Нет ответа"));
                        await Task.Delay(200);
                        await ReloadDataAsync(isEntered: false);
                        DisplayAlertOnEdit(response);
                    }
                }
                catch (Exception ex)
                {
                    // Same fallback log entry, with a fixed type of 2.
                    galnotix.Services.ActionLogger.LogStorageEdited(_BranchId, item.savePlaceId, item.savePlaceName, "", 2, false, ex.Message);
                    ViewModelBase.ShowNoInternetAlert();
                }
            }
        }
    });

    /// <summary>
    /// Starts ReloadDataAsync with its defaults and returns without waiting. Errors are handled
    /// inside ReloadDataAsync.
    /// </summary>
    public void ReloadData()
    {
        ReloadDataAsync();
    }

    /// <summary>
    /// Fetches every place of the branch, splits them by savePlaceType and refills the three
    /// collections. A positive expectedDelta follows an add and a negative one follows a delete;
    /// either makes the loop retry until the total moves that way. isEntered only matters when
    /// expectedDelta is 0.
    /// </summary>
    public async Task ReloadDataAsync(int expectedDelta = 0, bool isEntered = true)
    {
        // Without connectivity it only clears the loading flag. The collections keep their
        // previous contents.
        if (!ViewModelBase.CheckInternetConnection())
        {
            Application.Current.Dispatcher.Dispatch(() => IsLoading = false);
            return;
        }

        // Set through the dispatcher here and cleared in finally, so every path past this point
        // resets it.
        Application.Current.Dispatcher.Dispatch(() => IsLoading = true);
        try
        {
            // Baseline total, read once before any fetch, for the loop to compare against. A null
            // collection counts as 0.
            int initialTotalCount = (Vitrines?.Count ?? 0) + (Warehouses?.Count ?? 0) + (Other?.Count ?? 0);
            BasisApiClient client = new BasisApiClient(true, this._ApiToken);
            // A plain load gets one attempt. An add or delete gets four, each after the first
            // preceded by 400 ms, so the worst case adds 1.2 s of waiting on top of four requests.
            int maxRetries = expectedDelta != 0 ? 4 : 1;
            for (int retry = 0; retry < maxRetries; retry++)
            {
                if (retry > 0) await Task.Delay(400);
                // A null result, a status other than "0", or null items skips this attempt without
                // touching the collections. With a single attempt, the lists then simply stay as
                // they were.
                SavePlacesReponse result = await client.SavePlaces(_BranchId);
                if (result != null && result.status == "0" && result.items != null)
                {
                    // Types 1 and 2 and null-or-0 feed the three lists. An item of any other type
                    // lands in none of them, so newTotalCount can be below result.items.Count.
                    var vitrinesList = result.items.Where(x => x.savePlaceType.GetValueOrDefault() == 1).ToList();
                    var warehousesList = result.items.Where(x => x.savePlaceType.GetValueOrDefault() == 2).ToList();
                    var otherList = result.items.Where(x => x.savePlaceType == null || x.savePlaceType == 0).ToList();

                    int newTotalCount = vitrinesList.Count + warehousesList.Count + otherList.Count;

                    // Если это первая загрузка и данные пришли - выходим
                    // Если добавление прошло - количество выросло
                    // Если удаление прошло - количество уменьшилось
                    // В любом другом случае (дублирование/не прошло) - ретраим
                    Application.Current.Dispatcher.Dispatch(() =>
                    {
                        // Runs on the UI thread through the dispatcher. Every accepted fetch is
                        // shown, including ones that do not end the loop, and each dispatched
                        // lambda captures that attempt's own lists.
                        UpdateCollection(Vitrines, vitrinesList);
                        UpdateCollection(Warehouses, warehousesList);
                        UpdateCollection(Other, otherList);
                    });

                    // Only a plain load with isEntered true writes an entry record, with the three
                    // group sizes.
                    if (expectedDelta == 0 && isEntered)
                    {
                        galnotix.Services.ActionLogger.LogStorageEntered(_BranchId, vitrinesList.Count, warehousesList.Count, otherList.Count);
                    }

                    // Example: 7 places before an add with expectedDelta 1. A fetch returning 7
                    // goes on to the next attempt, and one returning 8 stops the loop. If all four
                    // return 7, the loop just ends with that data shown and no error.
                    if (expectedDelta == 0 || (expectedDelta > 0 && newTotalCount > initialTotalCount) || (expectedDelta < 0 && newTotalCount < initialTotalCount))
                    {
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception abandons the remaining attempts and shows the no-internet alert. It is
            // not rethrown, so an awaiting command continues to its result alert.
            Console.WriteLine(ex.Message);
            ViewModelBase.ShowNoInternetAlert();
        }
        finally
        {
            Application.Current.Dispatcher.Dispatch(() => IsLoading = false);
        }
    }

    /// <summary>
    /// Refills the given collection in place with Clear and then one Add per item, so bound views
    /// see a reset followed by single additions. A null collection is skipped.
    /// </summary>
    private void UpdateCollection<T>(ObservableCollection<T> collection, List<T> newItems)
    {
        if (collection == null) return;
        collection.Clear();
        foreach (var item in newItems) collection.Add(item);
    }

    /// <summary>
    /// Declared async void, so the calling command finishes without waiting for the alert to close.
    /// It shows a success message on the given page for status "0", an add error for any other
    /// status, and a server-connection message for a null response.
    /// </summary>
    private async void DisplayAlertOnAdd(Page page, CommonResponse result)
    {
        if (result != null && result.status == "0") await page.DisplayAlert("", "Место хранения успешно добавлено!", "OK");
        else if (result != null) await page.DisplayAlert("Ошибка", "Ошибка добавления места хранения", "OK");
        else await page.DisplayAlert("Ошибка", "Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз", "OK");
    }

    /// <summary>
    /// Same three-way choice for edits, shown on Application.Current.MainPage rather than on a
    /// passed page.
    /// </summary>
    private async void DisplayAlertOnEdit(CommonResponse result)
    {
        if (result != null && result.status == "0") await Application.Current.MainPage.DisplayAlert("", "Место хранения успешно отредактировано!", "OK");
        else if (result != null) await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка редактирования места хранения", "OK");
        else await Application.Current.MainPage.DisplayAlert("Ошибка", "Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз", "OK");
    }

    /// <summary>
    /// Same three-way choice for deletes, also shown on Application.Current.MainPage.
    /// </summary>
    private async void DisplayAlertOnRemove(CommonResponse result)
    {
        if (result != null && result.status == "0") await Application.Current.MainPage.DisplayAlert("", "Место хранения успешно удалено!", "OK");
        else if (result != null) await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка удаления места хранения", "OK");
        else await Application.Current.MainPage.DisplayAlert("Ошибка", "Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз", "OK");
    }
    #endregion

}
