/*
 * Shows one document's lines and collects scanned barcodes against them before sending them to the
 * API. The constructor that takes a token starts a background load, which replaces APNTitleData
 * with the document's items. ScanCommand matches each scan against those items and appends it to
 * ScannedData, and SaveCommand turns ScannedData into one request for the same document id. A scan
 * made before the load finishes searches an empty list and is reported as not found. IsLoading
 * brackets both the load and the save, and SaveButtonIsVisible is turned on by a matched scan and
 * off by a successful save.
 */
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.APN;
using galnotix.Services;
using galnotix.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace galnotix.ViewModels
{
    public class DocumentDetailsViewModel : ViewModelBase
    {
        string _ApiToken;
        string _NaklName;
        string _NaklData; // Данные накладной (номер) для заголовка
        /// <summary>
        /// Holds the lines returned by GetNaklData; ScanCommand searches only this collection.
        /// </summary>
        ObservableCollection<APNNaklDataResponse.Item> _APNTitleData;
        ObservableCollection<APNNaklDataResponse.Item> _ScannedItems;
        ObservableCollection<ScannedDataResult> _ScannedData;
        bool _SaveButtonIsVisible;
        int _NaklTitleId; // ID накладной для API

        /// <summary>
        /// Builds empty collections only; no load runs and _ApiToken stays null.
        /// </summary>
        public DocumentDetailsViewModel()
        {
            ScannedData = new ObservableCollection<ScannedDataResult>();
            APNTitleData = new ObservableCollection<APNNaklDataResponse.Item>();
            ScannedItems = new ObservableCollection<APNNaklDataResponse.Item>();
        }

        /// <summary>
        /// naklData is used both as the header number and as the initial NaklName. LoadData is
        /// started without awaiting, so the constructor returns before any items arrive.
        /// </summary>
        public DocumentDetailsViewModel(string apiToken, int naklTitleId, string naklData)
        {
            _ApiToken = apiToken;
            _NaklTitleId = naklTitleId;
            _NaklData = naklData;
            _NaklName = naklData;
            ScannedData = new ObservableCollection<ScannedDataResult>();
            APNTitleData = new ObservableCollection<APNNaklDataResponse.Item>();
            ScannedItems = new ObservableCollection<APNNaklDataResponse.Item>();
            LoadData();
        }

        private void LoadData()
        {
            // When offline, the load is logged as failed with zero items, and APNTitleData keeps
            // the empty collection set by the constructor.
            if (!CheckInternetConnection())
            {
                IsLoading = false;
                ActionLogger.LogApnDocumentDataLoaded(_NaklTitleId, _NaklData, 0, false, "Отсутствует подключение к интернету");
                return;
            }

            // Runs on a thread-pool thread and the task is not kept, so no caller can await it;
            // all exceptions are handled inside.
            Task.Run(async () =>
            {
                IsLoading = true;
                try
                {
                    BasisApiClient client = new BasisApiClient(true, _ApiToken);

                    var result = await client.GetNaklData(_NaklTitleId);

                    if (result != null && result.items != null)
                    {
                        var items = result.items.ToList();
                        // Replaces the whole collection through the setter instead of adding to
                        // the existing one.
                        APNTitleData = new ObservableCollection<APNNaklDataResponse.Item>(items);
                        ActionLogger.LogApnDocumentDataLoaded(_NaklTitleId, _NaklData, items.Count, true);
                    }
                    else
                    {
                        // A null response or a null items list counts as a successful load with
                        // zero lines.
                        APNTitleData = new ObservableCollection<APNNaklDataResponse.Item>();
                        ActionLogger.LogApnDocumentDataLoaded(_NaklTitleId, _NaklData, 0, true);
                    }
                }
                catch (Exception ex)
                {
                    ActionLogger.LogApnDocumentDataLoaded(_NaklTitleId, _NaklData, 0, false, ex.Message);
                    // Any exception, not only a network one, shows the same no-connection alert.
                    ShowNoInternetAlert();
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        public int NaklTitleId => _NaklTitleId;
        public string NaklData => _NaklData;

        public ObservableCollection<APNNaklDataResponse.Item> APNTitleData
        {
            get => _APNTitleData;
            set
            {
                Set(ref _APNTitleData, value);
            }
        }

        public string NaklName
        {
            get => _NaklName;
            set
            {
                Set(ref _NaklName, value);
            }
        }

        public ObservableCollection<ScannedDataResult> ScannedData
        {
            get => _ScannedData;
            set
            {
                Set(ref _ScannedData, value);
            }
        }

        /// <summary>
        /// barcodeValue is the raw scanned text, barcodeType is "datamatrix" or "ean13" as derived
        /// in ScanCommand, and scannedItem is the matched document line.
        /// </summary>
        public record ScannedDataResult(string barcodeValue, string barcodeType, APNNaklDataResponse.Item scannedItem);


        public bool SaveButtonIsVisible
        {
            get => _SaveButtonIsVisible;
            set
            {
                Set(ref _SaveButtonIsVisible, value);
            }
        }

        private System.Windows.Input.ICommand? _SaveCommand;
        /// <summary>
        /// Created on first access and then cached. Sends every entry in ScannedData, repeats
        /// included, as one request tagged with _NaklTitleId.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand => _SaveCommand ??= new Microsoft.Maui.Controls.Command(async (o) =>
        {
            // With nothing scanned it returns without logging and without touching IsLoading.
            if (ScannedData == null || ScannedData.Count == 0)
            {
                return;
            }

            if (!CheckInternetConnection())
            {
                ActionLogger.LogApnSaveCompleted(_NaklTitleId, _NaklData, ScannedData?.Count ?? 0, false, "Отсутствует подключение к интернету");
                return;
            }

            try
            {
                IsLoading = true;
                List<SaveDataToAPNRequestModel.Item> dataToSend = new List<SaveDataToAPNRequestModel.Item>();
                foreach (var e in ScannedData)
                {
                    var item = new SaveDataToAPNRequestModel.Item
                    {
                        data = e.barcodeValue,
                        naklTitleID = _NaklTitleId,
                        type = e.barcodeType
                    };
                    dataToSend.Add(item);
                }

                // Only the raw barcode strings are logged, and this happens before the network
                // call, so the attempt is recorded even when the call fails.
                ActionLogger.LogApnSaveRequested(_NaklTitleId, _NaklData, dataToSend.Count, dataToSend.Select(x => x.data).ToList());

                BasisApiClient client = new BasisApiClient(true, _ApiToken);

                SaveDataToAPNRequestModel request = new SaveDataToAPNRequestModel
                {
                    items = dataToSend.ToArray()
                };

                var result = await client.AddDataToAPN(request);

                // Only a status of exactly "0" counts as success; any other status or a null
                // response goes to the failure branch.
                if (result != null && result.status == "0")
                {
                    ActionLogger.LogApnSaveCompleted(_NaklTitleId, _NaklData, dataToSend.Count, true);
                    // ScannedData is kept, so after a later matched scan shows the button again,
                    // saving sends all earlier entries too.
                    SaveButtonIsVisible = false;

                    // The alert is dispatched to the UI thread and not awaited, so IsLoading is
                    // cleared before the user dismisses it.
                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                            "Успешно",
                            "Данные успешно отправлены",
                            "OK");
                    });
                }
                else
                {
                    var errorMessage = result != null ? $"Статус {result.status}" : "Нет ответа от сервера";
                    ActionLogger.LogApnSaveCompleted(_NaklTitleId, _NaklData, dataToSend.Count, false, errorMessage);
                    ShowNoInternetAlert();
                }
            }
            catch (Exception ex)
            {
                ActionLogger.LogApnSaveCompleted(_NaklTitleId, _NaklData, ScannedData?.Count ?? 0, false, ex.Message);
                ShowNoInternetAlert();
            }
            finally
            {
                IsLoading = false;
            }
        });

        private System.Windows.Input.ICommand? _ScanCommand;
        /// <summary>
        /// Expects the current ContentPage as the command parameter; any other parameter does
        /// nothing. Camera permission is requested only when not already granted, and the command
        /// stops silently if it is still refused.
        /// </summary>
        public System.Windows.Input.ICommand ScanCommand => _ScanCommand ??= new Microsoft.Maui.Controls.Command(async (o) =>
        {
            try
            {
                if (o is ContentPage page)
                {

                    var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();
                    if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                    {
                        status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();
                    }

                    if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                    {
                        return;
                    }

                    var popup = new Views.Popups.ScanPopup();

                    // A dismissed popup, or any result that is not a BarcodeResult, ends the
                    // command with no message.
                    if (await page.ShowPopupAsync(popup) is CameraScanner.Maui.BarcodeResult result)
                    {
                        // A null display value becomes empty, which can never equal a non-empty
                        // item barcode, so it ends as not found.
                        string rawValue = result.DisplayValue ?? "";
                        // Any format whose name does not contain "datamatrix" is labelled "ean13".
                        string barcodeType = result.BarcodeFormat.ToString().ToLower().Contains("datamatrix") ? "datamatrix" : "ean13";
                        
                        // КРИТИЧНО: Парсим честный знак сначала, чтобы получить GTIN для поиска
                        string gtin14 = "";
                        string gtin13 = "";
                        // A value that starts with "01" and is at least 16 characters long is
                        // treated as datamatrix even if the scanner reported another format.
                        if (barcodeType == "datamatrix" || (rawValue.StartsWith("01") && rawValue.Length >= 16))
                        {
                            barcodeType = "datamatrix";
                            // Извлекаем GTIN из формата 01 (GTIN-14: позиции 2-15, 14 символов)
                            if (rawValue.StartsWith("01") && rawValue.Length >= 16)
                            {
                                // For "0104601234567891" followed by more data, gtin14 is
                                // "04601234567891" and gtin13 is "4601234567891". TrimStart
                                // removes every leading zero, so "00012345678905" gives
                                // "12345678905", which has eleven characters.
                                gtin14 = rawValue.Substring(2, 14); // 14 символов
                                gtin13 = gtin14.TrimStart('0'); // без ведущих нулей
                            }
                        }

                        // Ищем сначала по полному значению (для честного знака), потом по GTIN
                        APNNaklDataResponse.Item? scannedItem = APNTitleData?.FirstOrDefault(x => 
                            !string.IsNullOrEmpty(x.barcode) && 
                            (x.barcode == rawValue || 
                             (!string.IsNullOrEmpty(gtin14) && x.barcode == gtin14) ||
                             (!string.IsNullOrEmpty(gtin13) && x.barcode == gtin13) ||
                             (!string.IsNullOrEmpty(gtin13) && x.barcode.TrimStart('0') == gtin13)));

                        // The search returns the first line, in APNTitleData order, that passes
                        // any of the four tests, so an earlier GTIN match beats a later exact
                        // match. The last test strips zeros on both sides: the item barcode
                        // "0004601234567891" matches gtin13 "4601234567891". Items with empty
                        // barcodes never match.
                        if (scannedItem != null)
                        {
                            // There is no duplicate check, so rescanning the same code appends
                            // another entry.
                            ScannedData.Add(new ScannedDataResult(rawValue, barcodeType, scannedItem));
                            SaveButtonIsVisible = true;
                            ActionLogger.LogApnItemScanned(_NaklTitleId, _NaklData, rawValue, barcodeType, scannedItem.productName, true, ScannedData.Count);
                        }
                        else
                        {
                            // An unmatched scan is logged with a null product name and is not
                            // added.
                            ActionLogger.LogApnItemScanned(_NaklTitleId, _NaklData, rawValue, barcodeType, null, false, ScannedData?.Count ?? 0);
                            Microsoft.Maui.Controls.Application.Current.MainPage.Dispatcher.Dispatch(async () =>
                            {
                                await page.DisplayAlert("Предупреждение", "Отсканированный товар не найден в накладной", "OK");
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including permission and popup failures, are only written to the
                // console, and the user sees nothing.
                Console.WriteLine(ex.Message);
            }
        });

        public ObservableCollection<APNNaklDataResponse.Item> ScannedItems
        {
            get => _ScannedItems;
            set
            {
                Set(ref _ScannedItems, value);
            }
        }
    }
}
