/*
 * Backs a screen that lists the goods attached to one storage place and lets the user add goods by
 * barcode scan or remove them, either one at a time or by selection. Every change goes through
 * BasisApiClient with the stored token and is written to ActionLogger. Each change is then
 * followed by LoadDataAsync, which refetches the list and, given an expected direction of change,
 * retries until the count moves that way. Scans pass through ProcessBarcodeAsync in one of two
 * modes. It either adds the product right after each scan, or, in a continuous session, only
 * collects regIds into a shared locked list that AddToStorageCommand adds in one batch once the
 * popup closes.
 */
using CameraScanner.Maui;
using Newtonsoft.Json;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels;
using galnotix.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Application = Microsoft.Maui.Controls.Application;
using CommunityToolkit.Maui.Views;
using galnotix.Views.Popups;
using galnotix.ViewModels.Base;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace galnotix.ViewModels
{
    public class StorageDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// _Token is passed, with useToken set, to every BasisApiClient this view model creates.
        /// </summary>
        string _Token;
        /// <summary>
        /// No save place is set here, so StorageItems starts empty and every command, as well as
        /// ProcessBarcodeAsync, returns at once because _SavePlace stays null.
        /// </summary>
        public StorageDetailViewModel(string token)
        {
            _Token = token;
            StorageItems = [];
        }

        /// <summary>
        /// Stores the place and branch, then starts the first load without awaiting it; with a null
        /// item nothing loads and StorageItems stays null.
        /// </summary>
        public StorageDetailViewModel(SavePlacesReponse.Item item, string token, int branchId)
        {
            _Token = token;
            _SavePlace = item;
            _BranchId = branchId;
            if (item != null)
            {
                LoadData(item);
            }
        }

        /// <summary>
        /// Each command field is created on the first read of its property and reused afterwards.
        /// </summary>
        ICommand _AddToStorageCommand;

        ICommand _DeleteFromStorage;
        ICommand _DeleteSelectedCommand;

        /// <summary>
        /// _SavePlace is the place whose goods are listed and changed; _BranchId scopes barcode
        /// lookups and tags every log entry.
        /// </summary>
        SavePlacesReponse.Item _SavePlace;
        int _BranchId;

        /// <summary>
        /// Expects the tapped GoodsInSavePlaceResponse.Item as parameter, and any other object does
        /// nothing. A response status of "0" counts as success, while any other status or no
        /// response shows an error.
        /// </summary>
        public ICommand DeleteFromStorage => _DeleteFromStorage ?? (_DeleteFromStorage = new Command(async (o) =>
        {
            if (!CheckInternetConnection() || _SavePlace == null) return;

            if (o is GoodsInSavePlaceResponse.Item item)
            {
                if (await Application.Current.MainPage.DisplayAlert("Подтверждение", $"Вы действительно хотите удалить {item.productName} из текущего места хранения", "Да", "Нет"))
                {
                    try
                    {
                        IsLoading = true;
                        var client = new BasisApiClient(useToken: true, token: _Token);
                        var resp = await client.DeleteProductFromSavePlace(_SavePlace.savePlaceId, item.regId);
                        var ok = resp != null && resp.status == "0";
                        // The result is logged before any alert is shown; on failure the reason is
                        // the server status, or "Нет ответа" when no response came.
                        Services.ActionLogger.LogStorageProductDeleted(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, item.regId, item.productName, ok, ok ? null : (resp != null ? $"Статус {resp.status}" : "Нет ответа"));
                        if (resp != null && resp.status == "0")
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Товар успешно удален из места хранения", "OK");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка удаления товара из места хранения", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                        Services.ActionLogger.LogStorageProductDeleted(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, item.regId, item.productName, false, ex.Message);
                        // Any exception, not only a network failure, is logged as a failed
                        // deletion and then shown as the no-internet alert.
                        ShowNoInternetAlert();
                    }
                    finally
                    {
                        // The pause and the reload with expectedDelta -1 run whether the deletion
                        // succeeded or not. LoadDataAsync then retries until the list shrinks, and
                        // its finally clears the IsLoading flag that this command set.
                        await Task.Delay(200);
                        await LoadDataAsync(_SavePlace, -1);
                    }
                }
            }
        }));

        /// <summary>
        /// Deletes each item whose IsSelected is set, one request at a time over a shared client. A
        /// failed item does not stop the loop, so 5 selected items with 3 successes end in the
        /// message "Удалено 3 из 5".
        /// </summary>
        public ICommand DeleteSelectedCommand => _DeleteSelectedCommand ?? (_DeleteSelectedCommand = new Command(async () =>
        {
            if (!CheckInternetConnection() || _SavePlace == null) return;

            // A null StorageItems yields an empty list, which leads to the nothing-selected alert.
            var selectedItems = StorageItems?.Where(i => i.IsSelected).ToList() ?? new List<GoodsInSavePlaceResponse.Item>();
            
            if (!selectedItems.Any())
            {
                await Application.Current.MainPage.DisplayAlert("Внимание", "Не выбрано ни одного товара для удаления", "OK");
                return;
            }

            if (await Application.Current.MainPage.DisplayAlert("Подтверждение", $"Вы действительно хотите удалить {selectedItems.Count} выбранных товаров из текущего места хранения?", "Да", "Нет"))
            {
                int successCount = 0;
                try
                {
                    IsLoading = true;
                    var client = new BasisApiClient(useToken: true, token: _Token);
                    
                    foreach (var item in selectedItems)
                    {
                        var resp = await client.DeleteProductFromSavePlace(_SavePlace.savePlaceId, item.regId);
                        if (resp != null && resp.status == "0")
                        {
                            successCount++;
                        }
                    }
                    
                    // batchSuccess is true only when every request returned status "0"; otherwise
                    // the log reason carries the count that succeeded.
                    var batchSuccess = successCount == selectedItems.Count;
                    Services.ActionLogger.LogStorageBatchProductsDeleted(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, selectedItems.Count, successCount, selectedItems.Select(x => x.productName).ToList(), batchSuccess, batchSuccess ? null : $"Удалено {successCount} из {selectedItems.Count}");
                    if (successCount == selectedItems.Count)
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Выбранные товары успешно удалены", "OK");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Внимание", $"Удалено {successCount} из {selectedItems.Count} товаров", "OK");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    // Here successCount holds only the deletions confirmed before the exception
                    // was thrown.
                    Services.ActionLogger.LogStorageBatchProductsDeleted(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, selectedItems.Count, successCount, selectedItems.Select(x => x.productName).ToList(), false, ex.Message);
                    ShowNoInternetAlert();
                }
                finally
                {
                    await Task.Delay(200);
                    // The negated selection count tells the reload to expect fewer items;
                    // LoadDataAsync checks only the direction, so any decrease ends its retries.
                    await LoadDataAsync(_SavePlace, -(selectedItems.Count));
                }
            }
        }));

        /// <summary>
        /// Validates one scan, looks it up within the branch, resolves duplicates, and then either
        /// adds the product at once or, when scannedRegIds is given, only records it for a later
        /// batch. It returns a product name and a status text for the continuous popup. It returns
        /// null on every early exit: no internet or save place, an invalid code, a closed popup, no
        /// choice among duplicates, a regId not above zero, or a failed immediate add.
        /// </summary>
        async Task<(string Name, string Status)?> ProcessBarcodeAsync(BarcodeResult res, Page page, List<int> scannedRegIds, Func<bool> isClosed = null, Dictionary<int, string> scannedProductNames = null)
        {
            if (!CheckInternetConnection() || _SavePlace == null) return null;

            var client = new BasisApiClient(useToken: true, token: _Token);
            var scannedValue = res.DisplayValue.Replace("\u001D", "");

            // EAN-13 codes must be exactly 13 digits and DataMatrix codes at least 19 characters;
            // other formats skip validation.
            if (res.BarcodeFormat == CameraScanner.Maui.BarcodeFormats.Ean13)
            {
                if (scannedValue.Length != 13 || !scannedValue.All(char.IsDigit))
                {
                    Services.ActionLogger.LogStorageScanError(_BranchId, _SavePlace?.savePlaceId ?? 0, _SavePlace?.savePlaceName ?? "", scannedValue, "Некорректный EAN-13", "Штрихкод должен содержать ровно 13 цифр");
                    await page.DisplayAlert("Внимание", "Некорректный EAN-13. Штрихкод должен содержать ровно 13 цифр.", "OK");
                    return null;
                }
            }
            else if (res.BarcodeFormat == CameraScanner.Maui.BarcodeFormats.DataMatrix)
            {
                if (scannedValue.Length < 19)
                {
                    Services.ActionLogger.LogStorageScanError(_BranchId, _SavePlace?.savePlaceId ?? 0, _SavePlace?.savePlaceName ?? "", scannedValue, "Некорректная маркировка", "Длина маркировки должна быть не менее 19 символов");
                    await page.DisplayAlert("Внимание", "Некорректная маркировка. Длина маркировки должна быть не менее 19 символов.", "OK");
                    return null;
                }
            }

            // Every format other than Ean13, including unvalidated ones, is sent to the server as
            // DataMatrix.
            var bType = res.BarcodeFormat == CameraScanner.Maui.BarcodeFormats.Ean13 
                ? BasisApiClient.BarcodeTypes.EAN13 
                : BasisApiClient.BarcodeTypes.DataMatrix;

            var data = await client.GoodsByBarcode(_BranchId, scannedValue, bType);

            // In a continuous session the popup may close while the lookup is still pending. The
            // result is then dropped, so nothing is recorded after AddToStorageCommand has taken
            // its snapshot.
            if (isClosed != null && isClosed()) return null;

            if (data != null && data.status == "0" && data.items != null && data.items.Length > 0)
            {
                GoodsByBarcodeResponse.Item selectedItem = null;

                // Several matches for one code open a selection popup; dismissing it leaves
                // selectedItem null, and the method then returns null without logging.
                if (data.items.Length > 1)
                {
                    if (await page.ShowPopupAsync(new GoodSelectionPopup(data.items.ToList())) is GoodsByBarcodeResponse.Item chosen)
                    {
                        selectedItem = chosen;
                        Services.ActionLogger.LogStorageProductPickedFromDuplicates(_BranchId, _SavePlace?.savePlaceId ?? 0, scannedValue, selectedItem.regId, selectedItem.productName, data.items.Length);
                    }
                }
                else
                {
                    selectedItem = data.items.FirstOrDefault();
                }

                if (selectedItem != null && selectedItem.regId > 0)
                {
                    // A product counts as already added if it is in the loaded list or was scanned
                    // earlier in this session. Both cases return the "Уже добавлен ранее" status,
                    // but only immediate mode also shows an alert.
                    bool alreadyAdded = false;
                    
                    // Проверяем, есть ли уже в загруженных данных (из сервера)
                    if (StorageItems != null && StorageItems.Any(x => x.regId == selectedItem.regId))
                    {
                        alreadyAdded = true;
                    }

                    // Проверяем, сканировали ли в текущей сессии
                    if (scannedRegIds != null)
                    {
                        // The lock is needed because this list is shared between scan callbacks
                        // and AddToStorageCommand, which reads it under the same lock.
                        lock (scannedRegIds)
                        {
                            if (scannedRegIds.Contains(selectedItem.regId))
                            {
                                alreadyAdded = true;
                            }
                        }
                    }

                    if (alreadyAdded)
                    {
                        Services.ActionLogger.LogStorageScanError(_BranchId, _SavePlace?.savePlaceId ?? 0, _SavePlace?.savePlaceName ?? "", scannedValue, "Товар уже добавлен", $"Товар {selectedItem.productName} уже привязан к текущему МХ");
                        if (scannedRegIds != null)
                            return (selectedItem.productName, "Уже добавлен ранее");
                            
                        await page.DisplayAlert("Внимание", "Товар уже был ранее добавлен в текущее место хранение!", "OK");
                        return (selectedItem.productName, "Уже добавлен ранее");
                    }

                    Services.ActionLogger.LogStorageProductScanned(_BranchId, _SavePlace?.savePlaceId ?? 0, _SavePlace?.savePlaceName ?? "", scannedValue, bType.ToString(), selectedItem.regId, selectedItem.productName, scannedRegIds != null);

                    // Session mode stops here: the regId and the name are recorded for the batch
                    // add, and nothing is sent to the server yet.
                    if (scannedRegIds != null)
                    {
                        lock (scannedRegIds)
                        {
                            scannedRegIds.Add(selectedItem.regId);
                            if (scannedProductNames != null && !string.IsNullOrEmpty(selectedItem.productName))
                            {
                                scannedProductNames[selectedItem.regId] = selectedItem.productName;
                            }
                        }
                        return (selectedItem.productName, "Готов к добавлению");
                    }

                    // Immediate mode adds the product now; on success it pauses, reloads while
                    // expecting the list to grow, and only then confirms to the user.
                    var dataResp = await client.AddProductToSavePlace(_SavePlace.savePlaceId, selectedItem.regId);
                    var ok = dataResp != null && dataResp.status == "0";
                    Services.ActionLogger.LogStorageProductAdded(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, selectedItem.regId, selectedItem.productName, ok, ok ? null : (dataResp != null ? $"Статус {dataResp.status}" : "Нет ответа"));

                    if (dataResp != null && dataResp.status == "0")
                    {
                        await Task.Delay(200);
                        await LoadDataAsync(_SavePlace, 1);
                        await page.DisplayAlert("", "Товар успешно добавлен в место хранения!", "OK");
                        return (selectedItem.productName, "Добавлен в место хранения");
                    }
                    else
                    {
                        await page.DisplayAlert("Ошибка", "Ошибка добавления товара в место хранения", "OK");
                    }
                }
            }
            else
            {
                Services.ActionLogger.LogStorageScanError(_BranchId, _SavePlace?.savePlaceId ?? 0, _SavePlace?.savePlaceName ?? "", scannedValue, "Товар не найден", $"Штрихкод {scannedValue} не найден в базе филиала #{_BranchId}");
                // In session mode an unknown code returns a status row instead of an alert, so
                // scanning can go on.
                if (scannedRegIds != null)
                    return ("Неизвестный штрихкод", "Товар не найден!");
                else
                    await page.DisplayAlert("Предупреждение", "Товар не найден!", "OK");
            }

            return null;
        }

        /// <summary>
        /// Takes the page that hosts the popups as parameter, and any other object does nothing.
        /// Camera permission is checked and requested if needed, and a denial just clears
        /// IsLoading. The ContinuousScanEnabled preference, false by default, chooses between a
        /// continuous session and a single scan.
        /// </summary>
        public ICommand AddToStorageCommand => _AddToStorageCommand ?? (_AddToStorageCommand = new Command<object>(async (o) =>
        {
            if (!CheckInternetConnection() || _SavePlace == null) return;

            if (o is Page page)
            {
                IsLoading = true;
                try
                {
                    var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.Camera>();
                    }
                    if (status != PermissionStatus.Granted)
                    {
                        IsLoading = false;
                        return;
                    }

                    if (Preferences.Get("ContinuousScanEnabled", false))
                    {
                        var popup = new ContinuousScanPopup();
                        var scannedRegIds = new List<int>();
                        var scannedNames = new Dictionary<int, string>();
                        // The scan callback captures isPopupClosed, so lookups still running after
                        // the popup closes are discarded.
                        bool isPopupClosed = false;

                        popup.OnBarcodeScanned = async (res) => 
                        {
                            return await ProcessBarcodeAsync(res, page, scannedRegIds, () => isPopupClosed, scannedNames);
                        };

                        await page.ShowPopupAsync(popup);
                        isPopupClosed = true;

                        var productNamesToLog = new List<string>();
                        List<int> idsToProcess;
                        // Ids and names are copied under the lock, so the batch below works on a
                        // fixed snapshot even if a callback is still running.
                        lock (scannedRegIds)
                        {
                            idsToProcess = scannedRegIds.ToList();
                            foreach (var id in idsToProcess)
                            {
                                if (scannedNames.TryGetValue(id, out var name))
                                {
                                    productNamesToLog.Add(name);
                                }
                            }
                        }

                        if (idsToProcess.Count > 0)
                        {
                            // Without internet the collected scans are dropped and no request is
                            // made.
                            if (!CheckInternetConnection()) { IsLoading = false; return; }

                            IsLoading = true;
                            var successCount = 0;
                            var client = new BasisApiClient(useToken: true, token: _Token);
                            // Adds run one after another, and failures are counted rather than
                            // retried. With 4 scanned and 3 added, both the log reason and the
                            // alert read 3 of 4.
                            foreach (var id in idsToProcess)
                            {
                                var dataResp = await client.AddProductToSavePlace(_SavePlace.savePlaceId, id);
                                if (dataResp != null && dataResp.status == "0")
                                {
                                    successCount++;
                                }
                            }

                            var batchSuccess = successCount == idsToProcess.Count;
                            Services.ActionLogger.LogStorageBatchProductsAdded(_BranchId, _SavePlace.savePlaceId, _SavePlace.savePlaceName, idsToProcess.Count, successCount, productNamesToLog, batchSuccess, batchSuccess ? null : $"Добавлено {successCount} из {idsToProcess.Count}");

                            await Task.Delay(300);
                            // The list is reloaded only when something was added, and the reload
                            // expects it to grow.
                            if (successCount > 0)
                                await LoadDataAsync(_SavePlace, successCount);

                            if (successCount == idsToProcess.Count)
                            {
                                await page.DisplayAlert("", "Все отсканированные товары успешно добавлены!", "OK");
                            }
                            else
                            {
                                await page.DisplayAlert("Внимание", $"Добавлено товаров: {successCount} из {idsToProcess.Count}", "OK");
                            }
                        }
                    }
                    else
                    {
                        var popup = new ScanPopup();
                        // The result is null when the popup closes without a barcode, and in that
                        // case nothing is processed.
                        var result = await page.ShowPopupAsync(popup, CancellationToken.None) as BarcodeResult;
                        
                        if (result != null)
                        {
                            // Passing null for the session list makes ProcessBarcodeAsync add the
                            // product immediately and show its own alerts.
                            await ProcessBarcodeAsync(result, page, null, null, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    Services.ActionLogger.LogError(ex, "StorageDetailViewModel.AddToStorageCommand");
                    // Any exception from the permission check, the popups or the requests is
                    // logged as an error and shown as the no-internet alert.
                    ShowNoInternetAlert();
                }
                // IsLoading is cleared here after either mode or after a caught exception; the
                // early returns above clear it themselves.
                IsLoading = false;
            }
        }));

        /// <summary>
        /// Starts LoadDataAsync without awaiting it so the constructor can call it; errors inside
        /// are caught there.
        /// </summary>
        void LoadData(SavePlacesReponse.Item item)
        {
            _ = LoadDataAsync(item);
        }

        /// <summary>
        /// Fetches the goods of the given place and replaces the contents of StorageItems through
        /// the dispatcher. An expectedDelta of 0 means a first load, with one attempt that is
        /// logged as opening the details. A nonzero value follows an add or a delete: up to 4
        /// attempts are made, 400 ms apart, until the fetched count moves in that sign's direction
        /// from the count held before the call. For example, with 10 items and expectedDelta -3,
        /// fetches returning 10, 10 and 9 stop at the third.
        /// </summary>
        async Task LoadDataAsync(SavePlacesReponse.Item item, int expectedDelta = 0)
        {
            if (item == null) return;
            if (!CheckInternetConnection())
            {
                // Without internet only IsLoading is cleared, and the list stays as it was.
                Application.Current.Dispatcher.Dispatch(() => { IsLoading = false; return; });
                return;
            }
            var client = new BasisApiClient(useToken: true, token: _Token);
            Application.Current.Dispatcher.Dispatch(() =>
            {
                IsLoading = true;
                return;
            });
            try
            {
                // Get the current count before loading to compare if items were added/deleted
                var initialCount = StorageItems?.Count ?? 0;

                // Если expectedDelta == 0 — первичная загрузка, ретраить не нужно (1 попытка)
                // Если expectedDelta != 0 (результат add/delete) — ретраим до 4 раз
                int maxRetries = expectedDelta != 0 ? 4 : 1;
                int retry = 0;

                while (retry < maxRetries)
                {
                    if (retry > 0) await Task.Delay(400);

                    var data = await client.GoodsInSavePlace(item.savePlaceId);

                    // loadedCount is read from the response rather than from StorageItems, because
                    // the dispatched update below may not have run yet; the status is not checked
                    // for this count.
                    var loadedCount = data?.items?.Length ?? 0;

                    Application.Current.Dispatcher.Dispatch(() =>
                    {
                        if (StorageItems == null)
                        {
                            StorageItems = new ObservableCollection<GoodsInSavePlaceResponse.Item>();
                        }
                        // The list is cleared on every attempt, so a failed response or a status
                        // other than "0" leaves it empty rather than holding old entries.
                        StorageItems.Clear();
                        if (data != null && data.status == "0" && data.items != null)
                        {
                            foreach (var goodsItem in data.items)
                            {
                                StorageItems.Add(goodsItem);
                            }
                        }
                        return;
                    });

                    if (expectedDelta == 0)
                        Services.ActionLogger.LogStorageDetailsOpened(_BranchId, item.savePlaceId, item.savePlaceName, data?.items?.Length ?? 0);

                    // Если количество изменилось в ожидаемую сторону — выходим
                    if (expectedDelta == 0 ||
                        (expectedDelta > 0 && loadedCount > initialCount) ||
                        (expectedDelta < 0 && loadedCount < initialCount))
                    {
                        break;
                    }

                    retry++;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                ShowNoInternetAlert();
            }
            finally
            {
                // Runs on every path, including after exceptions, and the commands rely on it to
                // clear the IsLoading flag they set.
                Application.Current.Dispatcher.Dispatch(() => { IsLoading = false; return; });
            }
        }

        ObservableCollection<GoodsInSavePlaceResponse.Item> _StorageItems;
        /// <summary>
        /// The collection is replaced only when it is null; otherwise LoadDataAsync refills the
        /// same instance in place.
        /// </summary>
        public ObservableCollection<GoodsInSavePlaceResponse.Item> StorageItems
        {
            get => _StorageItems;
            set => Set(ref _StorageItems, value);
        }

        GoodsInSavePlaceResponse.Item _StorageItem;
        public GoodsInSavePlaceResponse.Item StorageItem
        {
            get => _StorageItem;
            set => Set(ref _StorageItem, value);
        }
    }
}
