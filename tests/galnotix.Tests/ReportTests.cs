/*
 * Checks the indicator panel's reports on a headless phone after login. Each report is opened from
 * its tile, branches are picked in a popup, and the figures are fetched. They are then read from
 * portrait cards or, after rotating, from a grid row. Choose ticks branches and applies them. Card
 * taps a branch name when that branch's figures are folded away. The Reports table pairs each tile
 * with one card figure and one grid row of the second branch.
 */
using Xunit;

namespace galnotix.Tests;

public class ReportTests
{
    const string B1 = "Аптека №1 (Ленина, 12)", B2 = "Аптека №2 (Гагарина, 5)";

    /// <summary>
    /// Logs in with the default account first, because before login the main page has no panel
    /// tile. Returns the screen after the report tile is tapped.
    /// </summary>
    static string OpenReport(Phone phone, string tile)
    {
        phone.Login();
        phone.Device.Tap("Индикаторная панель");
        return phone.Device.Tap(tile);
    }

    // SelectionPopup: tick the branches and apply.
    static string Choose(Phone phone, params string[] branches)
    {
        // Each given name is toggled once. Применить returns the report screen, whose "Выбрано
        // филиалов" count the callers check.
        phone.Device.Tap("Выбрать филиалы");
        foreach (var b in branches) phone.Device.Toggle(b);
        return phone.Device.Tap("Применить");
    }

    // The card of a branch, opened when its figures sit in an expander.
    static string Card(Phone phone, string screen, string figure, string branch) =>
        screen.Contains(figure) ? screen : phone.Device.Tap(branch);

    // Figures of branch 2 that do not depend on the date: one on its card, one in its DataGrid row.
    static readonly (string Tile, string Card, string Row)[] Reports =
    [
        ("Выручка", "Вчера факт: 308.0 руб.", "| 350.0 | 350.0 | 308.0"),
        ("Реализованная наценка", "Вчера факт: 127.0 руб.", "| 120.0 | 120.0 | 127.0"),
        ("Товарные запасы", "Нехватка обяз. ассортимента: 3 шт.", B2 + " | Аптека | 3 | 1 | 0 | 6 | 234.0 | 0 | 0.0"),
        ("Персональные заказы", B2 + " 1 0 0 0", B2 + " | 1 | 0 | 0 | 0"),
        ("Приходы", "Расхождения по позициям: 1 шт.", B2 + " | 0 |  | 0.0 | 1 | 1"),
        ("Кассиры", "Средний чек: 99.7 руб.", B2 + " | Кузнецов Андрей Олегович | 99.7 | 1,097.0 | 1.6 | 32.9"),
        ("Продажи сегодня", "Сумма скидок: 7.0 руб.", B2 + " | 2 | 1 | 0 | 1 | 235.0 | 3 | 7.0 | 1 | 39.0"),
        ("Маркировка", "Уведомления поставщиков: 2 шт.", "| 2 | 1 | 1 | 2 |"),
        ("Изменение товарного запаса", "Упаковок без движения: 24 шт.", B2 + " | 1,974.0 | 201.0 | 291.0 | 371.0 | 1,111.0 | 24 | 588.0"),
    ];

    /// <summary>
    /// All nine reports run in one test. Each pass rotates back to portrait and goes Back to the
    /// panel, so the next tile tap and its card check start from the portrait panel.
    /// </summary>
    [Fact]
    public void PanelShowsNineReportsAndEachFillsCardsAndGridForTwoBranches()
    {
        using var phone = new Phone();
        phone.Login();
        var panel = phone.Device.Tap("Индикаторная панель");
        foreach (var (tile, _, _) in Reports) Assert.Contains(tile, panel);

        foreach (var (tile, card, row) in Reports)
        {
            phone.Device.Tap(tile);
            // The third branch is never ticked, so the fetched screen must not mention it.
            Assert.Contains("Выбрано филиалов: 2", Choose(phone, "Аптека №1", "Аптека №2"));
            var screen = phone.Device.Tap("Получить данные");
            Assert.Contains("- " + B1, screen);
            Assert.Contains("- " + B2, screen);
            Assert.DoesNotContain("Аптечный пункт", screen);
            Assert.Contains(card, Card(phone, screen, card, "Аптека №2"));

            // Rotate returns the landscape screen, where the DataGrid rows are joined with " | ".
            // Row figures are checked only in this layout.
            screen = phone.Device.Rotate();
            Assert.Contains("(landscape)", screen);
            Assert.Contains("- " + B1 + " | ", screen);
            Assert.Contains(row, screen);
            phone.Device.Rotate();
            Assert.Contains("Индикаторная панель", phone.Device.Back());
        }
    }

    [Fact]
    public void ParametersChangeTheFigures()
    {
        using var phone = new Phone();
        // Each report below is fetched twice for the same branch: once with the default field
        // value and once after changing one field. The two expected figures differ only by that
        // parameter.
        OpenReport(phone, "Товарные запасы");
        Choose(phone, "Аптека №1");
        Assert.Contains("Истекающий срок годности: 6 шт.", Card(phone, phone.Device.Tap("Получить данные"), "Истекающий", B1));
        phone.Device.Type("Количество месяцев до истечения срока годности", "2");
        Assert.Contains("Истекающий срок годности: 15 шт.", Card(phone, phone.Device.Tap("Получить данные"), "Истекающий", B1));
        phone.Device.Back();

        phone.Device.Tap("Персональные заказы");
        Choose(phone, "Аптека №1");
        Assert.Contains(B1 + " 3 1 1 0", phone.Device.Tap("Получить данные"));
        phone.Device.Pick("Количество дней для персональных заказов", "90");
        Assert.Contains(B1 + " 5 2 1 1", phone.Device.Tap("Получить данные"));
        phone.Device.Back();

        phone.Device.Tap("Кассиры");
        Choose(phone, "Аптека №1");
        Assert.Contains("Петров Сергей Иванович 6,959.0 руб.", phone.Device.Tap("Получить данные"));
        // The start date is built from today in the dd.MM.yyyy form. It is always three days back,
        // whatever day the test runs.
        phone.Device.Pick("Дата начала", DateTime.Today.AddDays(-3).ToString("dd.MM.yyyy"));
        Assert.Contains("Петров Сергей Иванович 2,213.0 руб.", phone.Device.Tap("Получить данные"));
        phone.Device.Back();

        phone.Device.Tap("Изменение товарного запаса");
        Choose(phone, "Аптека №1");
        Assert.Contains("Упаковок без движения: 70 шт.", Card(phone, phone.Device.Tap("Получить данные"), "Упаковок без", B1));
        phone.Device.Type("Количество дней для фиксации товара без движения", "1");
        Assert.Contains("Упаковок без движения: 161 шт.", Card(phone, phone.Device.Tap("Получить данные"), "Упаковок без", B1));
    }

    /// <summary>
    /// The popup's Cancel leaves the applied choice and figures as they were. In landscape each row
    /// carries Подробнее and Скрыть buttons, and the first matching tap hits the first row.
    /// </summary>
    [Fact]
    public void PersonalOrdersDetailsOpenBranchOrdersAndHideRemovesRowAndCancelKeepsChoice()
    {
        using var phone = new Phone();
        OpenReport(phone, "Персональные заказы");
        Choose(phone, "Аптека №1", "Аптека №2");
        phone.Device.Tap("Получить данные");

        // cancelling the popup changes nothing
        phone.Device.Tap("Выбрать филиалы");
        phone.Device.Toggle("Аптечный пункт");
        var screen = phone.Device.Tap("Отмена");
        Assert.Contains("Выбрано филиалов: 2", screen);
        Assert.Contains(B1 + " 3 1 1 0", screen);
        Assert.DoesNotContain("Аптечный пункт", screen);

        screen = phone.Device.Rotate();
        Assert.Contains(B1 + " | 3 | 1 | 1 | 0 | [Подробнее] [Скрыть]", screen);
        screen = phone.Device.Tap("Подробнее"); // the first row: branch 1
        Assert.Contains("== Заказы " + B1 + " ==", screen);
        Assert.Contains("Номер заказа: 9001", screen);
        Assert.Contains("Наценка: 57.7 %", screen);

        phone.Device.Back();
        screen = phone.Device.Tap("Скрыть"); // the first row: branch 1
        // Hiding a row also drops its branch from the selection, so the count falls from 2 to 1.
        Assert.Contains("Выбрано филиалов: 1", screen);
        Assert.DoesNotContain(B1, screen);
        Assert.Contains(B2 + " | 1 | 0 | 0 | 0", screen);
    }

    [Fact]
    public void ReportDataOfflineAlertsAndServerRefusalShowsNoFigures()
    {
        using var phone = new Phone();
        OpenReport(phone, "Изменение товарного запаса");
        Choose(phone, "Аптека №1");

        // Offline, the fetch ends in an alert instead of figures.
        phone.Device.Offline();
        var screen = phone.Device.Tap("Получить данные");
        Assert.Contains("Отсутствует соединение с сервером, проверьте подключение и попробуйте ещё раз", screen);
        // After the alert is closed, the card still shows its zero value.
        Assert.Contains("Снижение за 4 недели: 0.0 руб.", phone.Device.Answer("OK"));
        // Going online again makes the next fetch reach the server. That fetch then tests a
        // refused answer rather than the offline path.
        phone.Device.Online();

        // daysNoMove 0: the stand-in answers status "1"; the card stays empty
        phone.Device.Type("Количество дней для фиксации товара без движения", "0");
        screen = phone.Device.Tap("Получить данные");
        Assert.Contains("Снижение за 4 недели: 0.0 руб.", screen);
        Assert.DoesNotContain("10,044.0", screen);
        Assert.DoesNotContain("alert", screen);
    }
}
