/*
 * Exercises the storage places area on a headless phone. It covers opening the area by QR, the
 * three lists of places, and adding, editing and deleting a place. It also covers adding or
 * removing goods in a place, one at a time and with continuous scanning. Places and Goods build
 * the starting state, each waiting for a known text so a test begins on a loaded page. Lists cuts
 * the places screen at its "Добавить" buttons to tell the lists apart. The error tests check both
 * the messages and, through the server's data, that refused actions change nothing.
 */
using Xunit;

namespace galnotix.Tests;

public class StorageTests
{
    const string Ibuprofen = "0104601234010023215J7QX2M8K1ABC\u001D91EE10\u001D92dGVzdA";

    // The places page's lists: [0] витрины, [1] склады, [2] другое.
    static string[] Lists(string screen) => screen.Split("[Добавить ")[1..];

    /// <summary>
    /// With continuous set, the menu switch is turned on before the area opens. Shows first waits
    /// for the menu to render so Toggle finds the switch. Only the default QR waits for the place
    /// list, since the other QRs used here are refused.
    /// </summary>
    static Phone Places(string qr = Phone.StorageQr, bool continuous = false)
    {
        var phone = new Phone();
        if (continuous)
        {
            phone.Device.Tap("☰");
            phone.Shows("Потоковое сканирование");
            phone.Device.Toggle("Потоковое сканирование");
            phone.Device.Back();
        }
        phone.Open("Места хранения", qr);
        if (qr == Phone.StorageQr) phone.Sees("Сейф"); // the places have come
        return phone;
    }

    static Phone Goods(string place, bool continuous = false)
    {
        // Opens a place from the list and waits for "Добавлен:" so callers start with the place's
        // goods loaded.
        var phone = Places(continuous: continuous);
        phone.Device.Tap(place);
        phone.Sees("Добавлен:");
        return phone;
    }

    // A held camera reads the code again if the popup dropped the frame while busy.
    static void Held(Phone phone, string kind, string code, string expect)
    {
        phone.Device.Scan(kind, code);
        // Shows, unlike Sees, returns without failing once its wait ends. A missing result
        // therefore leads to one more scan, and Sees then fails if the result still does not come.
        if (!phone.Shows(expect).Contains(expect)) phone.Device.Scan(kind, code);
        phone.Sees(expect);
    }

    [Fact]
    public void QrOpensThePlacesInThreeLists()
    {
        using var phone = Places();
        var lists = Lists(phone.Screen);
        Assert.Contains("Витрина у входа\n  Товаров: 3", lists[0]);
        Assert.Contains("Витрина у кассы", lists[0]);
        Assert.Contains("Склад основной", lists[1]);
        Assert.Contains("Холодильник", lists[2]);
        Assert.Contains("Сейф", lists[2]);
    }

    [Fact]
    public void AddsAPlaceOfTheChosenType()
    {
        using var phone = Places();
        phone.Device.Tap("Добавить склад");
        phone.Device.Type("Название", "Склад аптечный");
        phone.Device.Tap("Добавить");
        // The new place must land in the second list, matching the склад type chosen by the
        // button.
        Assert.Contains("Склад аптечный", Lists(phone.Sees("Место хранения успешно добавлено!"))[1]);
    }

    [Fact]
    public void EditRenamesAndRetypesAPlace()
    {
        using var phone = Places();
        phone.Device.Tap("⋮ @ Сейф");
        phone.Device.Tap("Изменить");
        phone.Device.Type("Название", "Сейф кассы");
        phone.Device.Pick("Тип места хранения", "Витрина");
        phone.Device.Tap("Сохранить");
        var lists = Lists(phone.Sees("Место хранения успешно отредактировано!"));
        Assert.Contains("Сейф кассы", lists[0]);
        // Changing the type to Витрина moves the renamed place from the third list to the first.
        Assert.DoesNotContain("Сейф", lists[2]);
    }

    [Fact]
    public void DeletesAPlaceAfterConfirmation()
    {
        using var phone = Places();
        phone.Device.Tap("⋮ @ Сейф");
        Assert.Contains("Вы действительно хотите удалить Сейф?", phone.Device.Tap("Удалить"));
        phone.Device.Answer("Да");
        Assert.DoesNotContain("Сейф", Lists(phone.Sees("Место хранения успешно удалено!"))[2]);
    }

    [Fact]
    public void APlaceShowsItsGoods()
    {
        using var phone = Goods("Витрина у кассы");
        Assert.Contains("Товары в Витрина у кассы ==\n- Цитрамон П табл. №10", phone.Screen);
    }

    [Fact]
    public void ScanAddsGoodsSinglyWithAChoiceForASharedEan13()
    {
        using var phone = Goods("Холодильник");
        phone.Device.Tap("Добавить товар");
        // This EAN-13 belongs to more than one product, so a choice list appears. Only the product
        // tapped is added, and the драже one must not be.
        phone.Device.Scan("ean13", "4601234010061");
        phone.Sees("Выберите товар");
        phone.Device.Tap("Аскорбиновая кислота с глюкозой");
        Assert.DoesNotContain("драже", phone.Sees("Товар успешно добавлен в место хранения!"));
        phone.Device.Answer("OK");
        phone.Device.Tap("Добавить товар");
        // A datamatrix code adds its product directly, with no choice list.
        phone.Device.Scan("datamatrix", Ibuprofen);
        Assert.Contains("Ибупрофен табл. п/о 200 мг №50", phone.Sees("Товар успешно добавлен в место хранения!"));
    }

    [Fact]
    public void ContinuousScanAddsAllGoodsOnFinish()
    {
        // In continuous mode each scan only marks a product as ready to add. Nothing is added
        // until Завершить, after which both rows are checked with their "(off)" marker.
        using var phone = Goods("Холодильник", continuous: true);
        phone.Device.Tap("Добавить товар");
        Held(phone, "ean13", "4601234010139", "Гематоген 40 г\n| Готов к добавлению");
        Held(phone, "datamatrix", Ibuprofen, "Ибупрофен табл. п/о 200 мг №50\n| Готов к добавлению");
        phone.Device.Tap("Завершить");
        var screen = phone.Sees("Все отсканированные товары успешно добавлены!");
        Assert.Contains("Гематоген 40 г (off)", screen);
        Assert.Contains("Ибупрофен табл. п/о 200 мг №50 (off)", screen);
    }

    [Fact]
    public void RemovesOneProductAfterConfirmation()
    {
        using var phone = Goods("Витрина у входа");
        Assert.Contains("Вы действительно хотите удалить Лоратадин", phone.Device.Tap("Удалить @ Лоратадин"));
        phone.Device.Answer("Да");
        phone.Sees("Товар успешно удален из места хранения");
        phone.Device.Answer("OK");
        Assert.Contains("Парацетамол", phone.Sees("Лоратадин", gone: true));
    }

    [Fact]
    public void RemovesTheTickedProducts()
    {
        using var phone = Goods("Витрина у входа");
        phone.Device.Toggle("Парацетамол");
        phone.Device.Toggle("Лоратадин");
        // The confirmation counts the ticked products: two toggled, so it asks about 2.
        Assert.Contains("удалить 2 выбранных товаров", phone.Device.Tap("Удалить выбранные"));
        phone.Device.Answer("Да");
        phone.Sees("Выбранные товары успешно удалены");
        phone.Device.Answer("OK");
        // Sees with gone waits until Парацетамол leaves the screen, meaning the list has reloaded.
        var screen = phone.Sees("Парацетамол", gone: true);
        Assert.DoesNotContain("Лоратадин", screen);
        Assert.Contains("Аскорбиновая кислота драже", screen);
    }

    // ---- error paths ----

    [Fact]
    public void ScanQrPageRefusesAnotherAreasQrAndAnUnparsableOne()
    {
        // The inventory area's QR is scanned in the storage area and refused there. The plain
        // "hello" text, with no "|" separators, is then refused as unparsable.
        using var phone = Places(Phone.InventoryQr);
        phone.Sees("Этот QR-код предназначен для другого раздела");
        phone.Device.Answer("OK");
        phone.Device.Scan("qr", "hello");
        phone.Sees("Некорректный QR-код");
        Assert.Contains("Сканирование QR-кода", phone.Device.Answer("OK"));
    }

    [Fact]
    public void GoodsPageRefusesBadCodesAProductAlreadyThereAndAnEmptySelection()
    {
        using var phone = Goods("Витрина у кассы");
        phone.Device.Tap("Удалить выбранные");
        phone.Sees("Не выбрано ни одного товара для удаления");
        phone.Device.Answer("OK");
        // Each refused scan is closed with OK before the next Добавить товар tap. The EAN-13 has
        // 12 digits instead of 13, and the datamatrix has 15 characters, under the required 19.
        // The third product is already in the place.
        foreach (var (kind, code, message) in new[]
        {
            ("ean13", "460123401010", "Некорректный EAN-13. Штрихкод должен содержать ровно 13 цифр."),
            ("datamatrix", "010460123401002", "Некорректная маркировка. Длина маркировки должна быть не менее 19 символов."),
            ("ean13", "4601234010108", "Товар уже был ранее добавлен в текущее место хранение!"),
        })
        {
            phone.Device.Tap("Добавить товар");
            phone.Device.Scan(kind, code);
            phone.Sees(message);
            phone.Device.Answer("OK");
        }
        // Afterwards the server still holds exactly one good for place 302, so neither the empty
        // delete nor any refused scan changed its goods.
        Assert.Single(phone.Server.Data.PlaceGoods, g => g.SavePlaceId == 302);
    }

    [Fact]
    public void OfflineMakesNoRequestAndAnErrorStatusShowsNoPlaces()
    {
        using var phone = Goods("Витрина у кассы");
        phone.Device.Offline();
        phone.Device.Tap("Удалить @ Цитрамон");
        phone.Sees("Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз");
        // While offline the delete sends nothing, so the good is still in the server's data when
        // the alert shows.
        Assert.Contains(phone.Server.Data.PlaceGoods, g => g.SavePlaceId == 302 && g.RegId == 1010);
        phone.Device.Answer("OK");
        phone.Device.Online();
        // Two Backs leave the goods page and the places page, so the area can be opened again with
        // another QR.
        phone.Device.Back();
        phone.Device.Back();

        // A QR whose token the server refuses brings an empty list ("Нет витрин"). Adding a place
        // then fails, and nothing named Новая is saved.
        phone.Open("Места хранения", "269|bad-token|1");
        phone.Device.Tap("Добавить витрину");
        phone.Device.Type("Название", "Новая");
        phone.Device.Tap("Добавить");
        Assert.Contains("Нет витрин", phone.Sees("Ошибка добавления места хранения"));
        Assert.DoesNotContain(phone.Server.Data.SavePlaces, p => p.Name == "Новая");
    }
}
