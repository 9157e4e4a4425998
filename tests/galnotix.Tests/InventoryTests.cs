/*
 * xUnit tests that drive the inventory page through a Phone harness. Each test opens its own phone
 * and disposes it at the end. The tests open the inventory by its QR, scan codes or type
 * quantities, and check the screen text that Sees returns. Scans may stay in a local draft, be
 * sent to the server, or arrive from a second phone through P2PSyncServer, and reopening the
 * inventory shows which of these the counts reflect. The last test calls InventoryQuantityHelper
 * and InventoryDataModel.Item directly, without a phone.
 */
using galnotix.ApiClient.ApiModels;
using galnotix.Services;
using Xunit;

namespace galnotix.Tests;

public class InventoryTests
{
    /// <summary>
    /// Charcoal is a 13-digit EAN-13 whose row goes from 0 to 1 of 30 when scanned; IbuprofenDm is
    /// a DataMatrix string for a different row, which goes to 1 of 12.
    /// </summary>
    const string Charcoal = "4601234010115", IbuprofenDm = "0104601234010023215J7QX2M8K1ABC91EE1092dGVzdA";

    // The 911 tile and QR, once the rows are listed.
    static string OpenInventory(Phone phone)
    {
        phone.Open("Инвентаризация", Phone.InventoryQr);
        // Waiting for this text makes sure the rows are on screen before callers tap or assert,
        // and the returned screen text is what callers search.
        return phone.Sees("Отсканировано:");
    }

    [Fact]
    public void QrListsTheInventoryAndScansCountWithBatchChoice()
    {
        using var phone = new Phone();
        var screen = OpenInventory(phone);
        Assert.Contains("Мирамистин р-р 0,01% 150 мл", screen);
        Assert.Contains("Отсканировано: 0 из 24", screen);
        // 2 уп. 3/10 ч. is 2.3 packs at 10 parts per pack, matching the Но-шпа item built in the
        // last test.
        Assert.Contains("Отсканировано: 0 (из 2 уп. 3/10 ч.)", screen);

        phone.Device.Tap("Сканировать");
        phone.Device.Scan("ean13", Charcoal);
        phone.Sees("Отсканировано: 1 из 30");
        phone.Device.Tap("Сканировать");
        phone.Device.Scan("datamatrix", IbuprofenDm);
        phone.Sees("Отсканировано: 1 из 12");
        phone.Device.Tap("Сканировать");
        // This code matches more than one batch, so a batch chooser appears. Tapping 70109 counts
        // the scan against that batch only, while the row shown as 0 из 24 stays unchanged.
        phone.Device.Scan("ean13", "4601234010016");
        phone.Sees("Выберите партию");
        phone.Device.Tap("70109");
        screen = phone.Sees("Отсканировано: 1 из 10");
        Assert.Contains("Отсканировано: 0 из 24", screen);
    }

    [Fact]
    public void ContinuousScanningCountsEveryCodeUntilDone()
    {
        using var phone = new Phone();
        phone.Device.Tap("☰");
        phone.Sees("Потоковое сканирование (off)");
        // With continuous scanning on, one Сканировать tap keeps the scanner open. The second
        // Charcoal scan then counts as 2 without another tap, until Завершить closes the popup.
        phone.Device.Toggle("Потоковое сканирование");
        phone.Device.Back();
        OpenInventory(phone);
        phone.Device.Tap("Сканировать");
        phone.Device.Scan("ean13", Charcoal);
        phone.Sees("| Отсканировано: 1 из 30");
        phone.Device.Scan("ean13", Charcoal);
        Assert.Contains("| Активированный уголь табл. 250 мг №10", phone.Sees("| Отсканировано: 2 из 30"));
        phone.Device.Tap("Завершить");
        phone.Sees("popup", gone: true);
    }

    [Fact]
    public void ManualInputSetsPacksAndParts()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        phone.Device.Tap("Но-шпа");
        // 1 whole pack and 5 parts of 10 make 1.5 packs, shown as 1 уп. 5/10 ч.
        phone.Device.Type("Количество целых упаковок", "1");
        phone.Device.Type("Количество частей", "5");
        phone.Device.Tap("Сохранить");
        phone.Sees("Отсканировано: 1 уп. 5/10 ч. (из 2 уп. 3/10 ч.)");
    }

    [Fact]
    public void TotalsAndSendStoreTheScansOnTheServer()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        phone.Device.Tap("Сканировать");
        phone.Device.Scan("ean13", Charcoal);
        phone.Sees("Отсканировано: 1 из 30");
        phone.Device.Tap("Итоги");
        // 9 rows with 1 processed; the expected 122.30 units minus the 1.00 scanned gives the
        // shortage of 121.30.
        var screen = phone.Sees("Всего позиций: 9");
        Assert.Contains("Обработано позиций: 1", screen);
        Assert.Contains("Ожидается ед.: 122.30", screen);
        Assert.Contains("Отсканировано ед.: 1.00", screen);
        Assert.Contains("Недостача ед.: 121.30", screen);
        phone.Device.Tap("Закрыть");

        // The confirmation states the count as 1 упаковка, using the plural rules checked in the
        // last test.
        phone.Device.Tap("Отправить");
        phone.Sees("Данные отправлены: 1 упаковка");
        phone.Device.Answer("OK");
        phone.Device.Back();
        Assert.Contains("Отсканировано: 1 из 30", OpenInventory(phone)); // from the server; a kept draft would make it 2
    }

    [Fact]
    public void DraftKeptOverRestartIsSentFromTheMenu()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        phone.Device.Tap("Сканировать");
        phone.Device.Scan("ean13", Charcoal);
        phone.Sees("Отсканировано: 1 из 30");
        // The unsent scan survives Restart as a draft, so reopening still shows 1 of 30 before
        // anything has reached the server.
        phone.Restart();
        Assert.Contains("Отсканировано: 1 из 30", OpenInventory(phone));

        phone.Device.Back();
        phone.Device.Tap("☰");
        phone.Sees("Выгрузить черновики");
        // Uploading drafts from the menu names the session number, 501, and the pack count for
        // each draft.
        phone.Device.Tap("Выгрузить черновики");
        phone.Sees("Инвентаризация №501: 1 упаковка");
        phone.Device.Answer("OK");
        phone.Device.Back();
        Assert.Contains("Отсканировано: 1 из 30", OpenInventory(phone)); // from the server; a kept draft would make it 2
    }

    [Fact]
    public async Task LeaderReceivesScansFromASecondPhone()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        // Ведущий makes this phone wait for scans, and SendScansToPeer then plays the second phone
        // from the test process over loopback.
        phone.Device.Tap("Ведущий");
        phone.Sees("Ведущее устройство: ожидание сканов");
        var scan = new LocalScannedItem { type = "ean13", data = Charcoal, barcode = Charcoal, regId = 1011, naklDataId = 70111 };
        // The last argument must match this inventory's session. The mismatched one is refused, so
        // after the accepted send the received count is 1, not 2.
        Assert.False(await P2PSyncServer.SendScansToPeer("127.0.0.1", [scan], "sto-4b8d1e6a")); // a phone with another session's QR
        Assert.True(await P2PSyncServer.SendScansToPeer("127.0.0.1", [scan], "inv-7f3a9c2e"));
        Assert.Contains("Отсканировано: 1 из 30", phone.Sees("Получено сканов с других устройств: 1"));
        phone.Device.Back(); // the page stops its server
    }

    [Fact]
    public void BadCodesGetTheirAlerts()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        // The three cases are a 12-digit EAN-13, a 16-character DataMatrix below the 19-character
        // minimum, and a well-formed EAN-13 that no row holds. Each alert is dismissed before the
        // next scan.
        foreach (var (kind, code, alert) in new[]
        {
            ("ean13", "460123401011", "Некорректный EAN-13. Штрихкод должен содержать ровно 13 цифр."),
            ("datamatrix", "0104601234010023", "Некорректная маркировка. Длина маркировки должна быть не менее 19 символов."),
            ("ean13", "4006381333931", "Товар не найден в инвентаризации!"),
        })
        {
            phone.Device.Tap("Сканировать");
            phone.Device.Scan(kind, code);
            phone.Sees(alert);
            phone.Device.Answer("OK");
        }
        // None of the three rejected codes may have been counted on any row.
        Assert.DoesNotContain("Отсканировано: 1", phone.Screen);
    }

    [Fact]
    public void ManualInputRejectsBadPackagesAndParts()
    {
        using var phone = new Phone();
        OpenInventory(phone);
        phone.Device.Tap("Но-шпа");
        // Packs are checked first and parts only after packs parse. Отмена then discards the edit,
        // leaving the row at 0.
        phone.Device.Type("Количество целых упаковок", "abc");
        phone.Device.Tap("Сохранить");
        phone.Sees("Неверное количество упаковок. Введите число от 0 до 99999.");
        phone.Device.Answer("OK");
        phone.Device.Type("Количество целых упаковок", "1");
        phone.Device.Type("Количество частей", "x");
        phone.Device.Tap("Сохранить");
        phone.Sees("Неверное количество частей.");
        phone.Device.Answer("OK");
        phone.Device.Tap("Отмена");
        Assert.Contains("Отсканировано: 0 (из 2 уп. 3/10 ч.)", phone.Sees("popup", gone: true));
    }

    [Fact]
    public void QuantityRulesOfPluralsSummaryAndAmountDisplay()
    {
        // 1 and 21 take the singular form, 2 the few-form, and 5 and 11 the many-form, so 11 is
        // not treated like 1 even though it ends in 1.
        foreach (var (n, text) in new[] { (1, "1 упаковка"), (2, "2 упаковки"), (5, "5 упаковок"), (11, "11 упаковок"), (21, "21 упаковка") })
            Assert.Equal(text, InventoryQuantityHelper.FormatPlural(n, "упаковка", "упаковки", "упаковок"));

        var noShpa = new InventoryDataModel.Item { regId = 1005, naklDataId = 70104, ratio = 10, totalAmount = 2.3 };
        var scans = new[]
        {
            new LocalScannedItem { type = "ean13", naklDataId = 70104, addedAmount = 1.5 },
            new LocalScannedItem { type = "ean13", naklDataId = 70104, addedAmount = 0.2 },
            new LocalScannedItem { type = "datamatrix", naklDataId = 70104 },
        };
        // The ean13 scans add 1.5 and 0.2, and the DataMatrix scan with no addedAmount adds one
        // pack. That gives 2.7, which at ratio 10 is 2 packs and 7/10 parts.
        Assert.Equal("2 упаковки и 7/10 ч.", InventoryQuantityHelper.CalculateSummary(scans, [noShpa]).FormattedSummary);

        // Without a ratio, amounts show as plain counts. With ratio 10, 0.2 of 0.5 shows as 2/5
        // parts because both are below one pack, and whole amounts show in packs.
        Assert.Equal("Отсканировано: 3 из 4", new InventoryDataModel.Item { scannedAmount = 3, totalAmount = 4 }.AmountDisplay);
        Assert.Equal("Отсканировано: 2/5 ч.", new InventoryDataModel.Item { ratio = 10, scannedAmount = 0.2, totalAmount = 0.5 }.AmountDisplay);
        Assert.Equal("Отсканировано: 2 уп. (из 2 уп.)", new InventoryDataModel.Item { ratio = 10, scannedAmount = 2, totalAmount = 2 }.AmountDisplay);
    }
}
