using CameraScanner.Maui;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels;
using galnotix.Services;
using galnotix.Services.LocalStorageService;
using galnotix.ViewModels.Base;
using galnotix.Views.Popups;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace galnotix.ViewModels
{
    /// <summary>
    /// Inventory screen. Each scan is applied to Items and kept in the local draft until the server
    /// or the leader device accepts it, so a reload never loses unsent scans.
    /// </summary>
    public class InventoryViewModel : ViewModelBase
    {
        string _Token;
        int _InventoryTitleId;
        InventoryDraft _Draft;
        Page _Page;
        CancellationTokenSource _Cts;
        P2PDiscoveryService _Discovery;
        P2PSyncServer _SyncServer;
        string _LeaderIp;

        ICommand _ScanCommand;
        ICommand _ManualInputCommand;
        ICommand _SummaryCommand;
        ICommand _SendCommand;
        ICommand _LeadCommand;
        ICommand _JoinCommand;
        ICommand _SendToLeaderCommand;

        public InventoryViewModel(string token, int inventoryTitleId)
        {
            _Token = token;
            _InventoryTitleId = inventoryTitleId;
            _Draft = DraftStorage.Load(inventoryTitleId);
            _Draft.token = token;
            Items = new ObservableCollection<InventoryDataModel.Item>();
            ActionLogger.CurrentSessionToken = token;
        }

        // Страница показана: загрузка позиций
        public void Start(Page page)
        {
            _Page = page;
            _ = LoadAsync();
        }

        // Страница закрыта: отмена загрузки и остановка P2P
        public void Stop()
        {
            _Cts?.Cancel();
            StopP2P();
        }

        void StopP2P()
        {
            _Discovery?.Stop();
            _SyncServer?.Stop();
        }

        async Task LoadAsync()
        {
            if (!CheckInternetConnection()) return;
            _Cts = new CancellationTokenSource();
            var token = _Cts.Token;
            var popup = new ProgressPopup();
            // Not awaited, so the request starts while the popup is showing.
            _ = _Page.ShowPopupAsync(popup);

            var data = await new BasisApiClient(true, _Token).GetDataFromInventory(_InventoryTitleId, token);
            await popup.CloseAsync();
            // Cancelled by Stop: Items is left untouched and no alert is shown.
            if (token.IsCancellationRequested) return;

            if (data != null && data.status == "0" && data.items != null)
            {
                // Items is replaced as a whole, so draft scans are reapplied. Sent scans leave the
                // draft before a reload, so none is counted twice.
                Items = new ObservableCollection<InventoryDataModel.Item>(data.items);
                // Неотправленные сканы черновика добавляются к данным сервера
                ApplyScans(_Draft.items);
            }
            else
            {
                await _Page.DisplayAlert("Ошибка", "Не удалось загрузить данные инвентаризации", "OK");
            }
        }

        void ApplyScans(IEnumerable<LocalScannedItem> scans)
        {
            foreach (var scan in scans)
            {
                // A positive naklDataId picks the line, otherwise regId does. Scans with no
                // matching line are skipped but stay in the draft.
                var item = Items.FirstOrDefault(x => scan.naklDataId > 0 ? x.naklDataId == scan.naklDataId : x.regId == scan.regId);
                if (item == null) continue;
                item.scannedAmount += scan.addedAmount;
                item.TriggerHighlight();
            }
        }

        // Учитывает сканы в списке и сохраняет их в черновик
        void Record(List<LocalScannedItem> scans)
        {
            // Only the new scans are applied, because applying the whole draft would count earlier
            // ones again.
            ApplyScans(scans);
            _Draft.items.AddRange(scans);
            DraftStorage.Save(_Draft);
        }

        async Task<(string, string)?> ProcessBarcodeAsync(BarcodeResult res)
        {
            // GS separators are removed before the length checks and before the value is stored.
            var scannedValue = res.DisplayValue.Replace("\u001D", "");
            var isEan13 = res.BarcodeFormat == BarcodeFormats.Ean13;

            if (isEan13 && (scannedValue.Length != 13 || !scannedValue.All(char.IsDigit)))
            {
                await _Page.DisplayAlert("Внимание", "Некорректный EAN-13. Штрихкод должен содержать ровно 13 цифр.", "OK");
                return null;
            }
            if (res.BarcodeFormat == BarcodeFormats.DataMatrix && scannedValue.Length < 19)
            {
                await _Page.DisplayAlert("Внимание", "Некорректная маркировка. Длина маркировки должна быть не менее 19 символов.", "OK");
                return null;
            }

            // EAN-13 ищется по штрихкоду, маркировка по GTIN после AI 01
            var gtin = !isEan13 && scannedValue.StartsWith("01") && scannedValue.Length >= 16 ? scannedValue.Substring(2, 14).TrimStart('0') : null;
            // Leading zeros are trimmed on both sides so unpadded GTINs still match:
            // 0100012345678905 gives 12345678905.
            var matches = Items.Where(x => isEan13 ? x.barcode == scannedValue : gtin != null && x.HasGtin && x.GTIN.TrimStart('0') == gtin).ToList();
            // Several matches go to the user. Closing the selection yields null, which records
            // nothing and shows no alert.
            var item = matches.Count > 1
                ? await _Page.ShowPopupAsync(new BatchSelectionPopup(matches)) as InventoryDataModel.Item
                : matches.FirstOrDefault();

            if (item == null)
            {
                if (matches.Count == 0)
                    await _Page.DisplayAlert("Предупреждение", "Товар не найден в инвентаризации!", "OK");
                return null;
            }

            Record(new List<LocalScannedItem> { new LocalScannedItem { type = isEan13 ? "ean13" : "datamatrix", data = scannedValue, regId = item.regId, naklDataId = item.naklDataId, barcode = item.barcode } });
            // Null tells the caller that nothing was recorded.
            return (item.tovName, item.AmountDisplay);
        }

        public ICommand ScanCommand => _ScanCommand ??= new Command(async o =>
        {
            try
            {
                if (Preferences.Get("ContinuousScanEnabled", false))
                    await _Page.ShowPopupAsync(new ContinuousScanPopup { OnBarcodeScanned = ProcessBarcodeAsync });
                else if (await _Page.ShowPopupAsync(new ScanPopup()) is BarcodeResult result)
                    await ProcessBarcodeAsync(result);
            }
            catch (Exception ex)
            {
                ActionLogger.LogError(ex, "InventoryViewModel.ScanCommand");
            }
        });

        public ICommand ManualInputCommand => _ManualInputCommand ??= new Command(async o =>
        {
            if (o is InventoryDataModel.Item item && await _Page.ShowPopupAsync(new ManualInputPopup(item.scannedAmount, item.ratio, item)) is double amount && amount != item.scannedAmount)
            {
                // The popup returns a new total, stored as a signed difference rounded to 5
                // places: with 2.3 scanned and 2 entered, this gives -0.3.
                Record(new List<LocalScannedItem> { new LocalScannedItem { type = "ean13", data = item.barcode, regId = item.regId, naklDataId = item.naklDataId, barcode = item.barcode, addedAmount = Math.Round(amount - item.scannedAmount, 5) } });
            }
        });

        public ICommand SummaryCommand => _SummaryCommand ??= new Command(async o =>
        {
            // Shortage and excess are clamped per line, so a surplus on one line cannot hide a
            // shortage on another.
            await _Page.ShowPopupAsync(new InventorySummaryPopup(Items.Count, Items.Count(x => x.scannedAmount > 0),
                Items.Sum(x => x.totalAmount), Items.Sum(x => x.scannedAmount),
                Items.Sum(x => Math.Max(0, x.totalAmount - x.scannedAmount)), Items.Sum(x => Math.Max(0, x.scannedAmount - x.totalAmount))));
        });

        public ICommand SendCommand => _SendCommand ??= new Command(async o =>
        {
            if (IsLoading) return;
            // This is a snapshot: scans recorded during the request, such as ones from other
            // devices, stay in the draft after success.
            var scans = _Draft.items.ToList();
            if (scans.Count == 0)
            {
                await _Page.DisplayAlert("", "Нет новых сканов для отправки", "OK");
                return;
            }
            if (!CheckInternetConnection()) return;

            IsLoading = true;
            CommonResponse resp = null;
            try
            {
                resp = await new BasisApiClient(true, _Token).AddDataToInventory(_InventoryTitleId, DraftStorage.ToRequest(scans));
            }
            catch (Exception ex)
            {
                ActionLogger.LogError(ex, "InventoryViewModel.SendCommand");
            }
            IsLoading = false;

            if (resp != null && resp.status == "0")
            {
                // Only the sent snapshot leaves the draft, and the draft is saved before LoadAsync
                // reapplies the rest.
                _Draft.items.RemoveAll(scans.Contains);
                DraftStorage.Save(_Draft);
                // Calculated before LoadAsync replaces Items.
                var summary = InventoryQuantityHelper.CalculateSummary(scans, Items);
                await LoadAsync();
                await _Page.DisplayAlert("", $"Данные отправлены: {summary.FormattedSummary}", "OK");
            }
            else
            {
                await _Page.DisplayAlert("Ошибка", "Не удалось отправить данные. Сканы сохранены в черновике.", "OK");
            }
        });

        // Ведущее устройство: рассылает инвентаризацию и принимает сканы других устройств
        public ICommand LeadCommand => _LeadCommand ??= new Command(o =>
        {
            StopP2P();
            _SyncServer = new P2PSyncServer(_Token);
            // Recorded on the main thread because Record changes Items and the draft.
            _SyncServer.OnScansReceived += scans => MainThread.BeginInvokeOnMainThread(() =>
            {
                // Received scans join the leader's own draft and reach the server only through its
                // SendCommand.
                Record(scans);
                P2PStatus = $"Получено сканов с других устройств: {scans.Count}";
            });
            _SyncServer.Start();
            _Discovery = new P2PDiscoveryService();
            _Discovery.StartBroadcasting(_InventoryTitleId.ToString(), DateTime.Now.Ticks);
            P2PStatus = "Ведущее устройство: ожидание сканов";
        });

        // Подключение: поиск ведущего устройства той же инвентаризации
        public ICommand JoinCommand => _JoinCommand ??= new Command(o =>
        {
            StopP2P();
            _Discovery = new P2PDiscoveryService();
            _Discovery.OnDeviceFound += (ip, inventoryId, ticks) => MainThread.BeginInvokeOnMainThread(() =>
            {
                // Each found device replaces the previous address, so the last one heard is used.
                _LeaderIp = ip;
                HasLeader = true;
                P2PStatus = $"Найдено ведущее устройство: {ip}";
            });
            _Discovery.StartListening(_InventoryTitleId.ToString());
            P2PStatus = "Поиск ведущего устройства...";
        });

        public ICommand SendToLeaderCommand => _SendToLeaderCommand ??= new Command(async o =>
        {
            var scans = _Draft.items.ToList();
            if (scans.Count == 0)
            {
                await _Page.DisplayAlert("", "Нет новых сканов для отправки", "OK");
                return;
            }

            // On failure the scans stay in the draft for another try.
            if (await P2PSyncServer.SendScansToPeer(_LeaderIp, scans, _Token))
            {
                // Items is not reloaded. After the next load these scans show only once the leader
                // has sent them to the server.
                _Draft.items.RemoveAll(scans.Contains);
                DraftStorage.Save(_Draft);
                await _Page.DisplayAlert("", $"Передано ведущему устройству: {InventoryQuantityHelper.CalculateSummary(scans, Items).FormattedSummary}", "OK");
            }
            else
            {
                await _Page.DisplayAlert("Ошибка", "Не удалось передать сканы ведущему устройству", "OK");
            }
        });

        ObservableCollection<InventoryDataModel.Item> _Items;
        public ObservableCollection<InventoryDataModel.Item> Items
        {
            get => _Items;
            set => Set(ref _Items, value);
        }

        string _P2PStatus;
        public string P2PStatus
        {
            get => _P2PStatus;
            set => Set(ref _P2PStatus, value);
        }

        bool _HasLeader;
        public bool HasLeader
        {
            get => _HasLeader;
            set => Set(ref _HasLeader, value);
        }
    }
}
