/*
 * Drives the invoice acceptance area on a headless phone. Each test opens the area by scanning its
 * QR, picks an invoice, scans goods barcodes and checks what the screen and the server's data
 * show. Invoice and Scan are the shared steps. Scan waits for its result before returning, so one
 * scan never starts before the last has shown.
 */
using Xunit;

namespace galnotix.Tests;

public class InvoiceTests
{
    /// <summary>
    /// Waits for the invoice in the list and then for one of its lines, so callers start on a
    /// loaded invoice. The caller disposes the returned phone.
    /// </summary>
    static Phone Invoice()
    {
        var phone = new Phone();
        phone.Open("Приемка накладных", Phone.InvoicesQr);
        phone.Sees("ПН-0412");
        phone.Device.Tap("ПН-0412");
        phone.Sees("Но-шпа табл. 40 мг №100");
        return phone;
    }

    /// <summary>
    /// Sees fails the test if expect never appears within its wait. Without expect, it waits for
    /// the scanned code itself, printed indented on its own line.
    /// </summary>
    static string Scan(Phone phone, string kind, string code, string expect = null)
    {
        phone.Device.Tap("Сканировать");
        phone.Device.Scan(kind, code);
        return phone.Sees(expect ?? "\n  " + code); // the code under "Отсканировано"
    }

    [Fact]
    public void QrWithTwoIdsListsBothInvoices()
    {
        using var phone = new Phone();
        phone.Open("Приемка накладных", Phone.InvoicesQr);
        Assert.Contains("Накладная № ПН-0412\n  ООО «Пульс»", phone.Sees("ПН-0415"));
        Assert.Contains("Накладная № ПН-0415\n  АО «Протек»", phone.Screen);
    }

    [Fact]
    public void AnInvoiceShowsItsLines()
    {
        using var phone = Invoice();
        var screen = phone.Screen;
        Assert.Contains("== ПН-0412 ==", screen);
        Assert.Contains("Ибупрофен табл. п/о 200 мг №50", screen);
        Assert.Contains("Штрихкод: 4601234010016\n  Количество: 10", screen);
    }

    [Fact]
    public void ScannedLineBarcodesAreAccepted()
    {
        using var phone = Invoice();
        Scan(phone, "ean13", "4601234010016");
        // Taking index 1 of the split keeps only the text after the scanned heading. The product
        // names must therefore come from the scanned list, not from the invoice lines shown above
        // it.
        var scanned = Scan(phone, "datamatrix", "0104601234010023215J7QX2M8K1ABC91EE1092dGVzdA").Split("Отсканировано")[1];
        Assert.Contains("Парацетамол табл. 500 мг №20", scanned);
        Assert.Contains("Ибупрофен табл. п/о 200 мг №50", scanned);
        Assert.Contains("[Сохранить]", scanned);
    }

    [Fact]
    public void SaveSendsTheScans()
    {
        using var phone = Invoice();
        Scan(phone, "ean13", "4601234010016");
        phone.Device.Tap("Сохранить");
        Assert.DoesNotContain("[Сохранить]", phone.Sees("Данные успешно отправлены"));
        // Single fails unless exactly one invoice with id 401 is in the server data.
        var invoice = phone.Server.Data.Invoices.Single(i => i.NaklTitleID == 401);
        Assert.True(invoice.Accepted);
        Assert.Contains(invoice.Scans, s => s.Data == "4601234010016");

        // Closes the success alert before the next scan.
        phone.Device.Answer("OK");
        Scan(phone, "ean13", "4601234010054"); // a second save sends the whole list again: it replaces, not adds
        phone.Device.Tap("Сохранить");
        phone.Sees("Данные успешно отправлены");
        Assert.Equal(new[] { "4601234010016", "4601234010054" }, invoice.Scans.Select(s => s.Data));
    }

    [Fact]
    public void AForeignBarcodeIsNotInTheInvoice()
    {
        using var phone = Invoice();
        Scan(phone, "ean13", "4006381333931", "Отсканированный товар не найден в накладной");
        Assert.Contains("Ничего не отсканировано", phone.Device.Answer("OK"));
    }
}
