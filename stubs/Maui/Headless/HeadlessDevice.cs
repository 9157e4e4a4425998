// Stand-in for the phone (headless, see README): runs the app on the UI loop, prints the screen as text and plays the user's commands.
using System.Diagnostics.Metrics;
using CameraScanner.Maui;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using UraniumUI.Controls;
using UraniumUI.Material.Controls;
using RadioButton = InputKit.Shared.Controls.RadioButton;

namespace Microsoft.Maui.Headless;

/// <summary>
/// Drives the app without a screen. Start prepares the data directory, device state and UiLoop,
/// then builds the app on the loop. Each user command runs its action on the loop through Run,
/// which repeats it for about three seconds while it throws HeadlessDeviceException, then returns
/// Screen. Screen first waits until the loop is quiet, no HTTP request seen by the meter listener
/// is active, and no work started from the loop still runs elsewhere. It then prints the shown
/// page, popups and dialogs as indented text. Commands find their targets by x:Name or shown text,
/// and RunConsole reads them line by line from standard input.
/// </summary>
public class HeadlessDeviceException(string message) : Exception(message);

public class HeadlessDevice
{
    static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(150), BusyQuiet = TimeSpan.FromMilliseconds(600), Max = TimeSpan.FromSeconds(15);
    static int _httpActive, _httpStarted, _httpStartedSeen, _offLoop;
    // work the app started from the loop (Task.Run, continuations) carries this flag: counted while it runs on another thread
    static readonly AsyncLocal<bool> _fromLoop = new(change =>
    {
        if (change.ThreadContextChanged && !UiLoop.IsUiThread) Interlocked.Add(ref _offLoop, change.CurrentValue ? 1 : -1);
    });
    static MeterListener _httpListener;

    public MauiApp MauiApp { get; private set; }
    public Application App { get; private set; }

    public static HeadlessDevice Start(Func<MauiApp> createApp, string dataDir)
    {
        WatchHttp();
        // the test's own thread blocks while it waits on the device: more pool threads, so the app's background work is not held up behind it
        ThreadPool.GetMinThreads(out var workers, out var io);
        ThreadPool.SetMinThreads(Math.Max(workers, 16), io);
        Directory.CreateDirectory(dataDir);
        HeadlessDeviceState.DataDirectory = dataDir;
        HeadlessDeviceState.Reset();
        UiLoop.Start();
        var device = new HeadlessDevice();
        device.Run(() =>
        {
            _fromLoop.Value = true;
            device.MauiApp = createApp();
            device.App = (Application)device.MauiApp.Services.GetService(typeof(IApplication)); // its MainPage appears by itself
        });
        return device;
    }

    public string Tap(string target) => Run(() =>
    {
        var dialog = Overlays.Dialogs.LastOrDefault();
        if (Modal() != null || dialog?.Buttons.Any(b => b.Contains(target.Trim(), StringComparison.OrdinalIgnoreCase)) == true) { AnswerTop(target); return; }
        Find(target, n => Activation(n, target), "tap").Item2();
    });

    public string Type(string field, string text) => Run(() =>
    {
        if (Modal() is { } d)
        {
            if (d.Kind != "prompt") throw new HeadlessDeviceException($"the {d.Kind} is open; answer it first");
            d.Input = text;
            return;
        }
        var input = FindInput(field, n => n is Entry or TextField or Stepper, "type into");
        switch (input)
        {
            case Entry e: e.Text = text; break;
            case TextField t: t.Text = text; break;
            case Stepper s: s.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture); break;
        }
    });

    public string Toggle(string target) => Run(() =>
    {
        NoModal();
        var input = FindInput(target, n => n is Switch or InputKit.Shared.Controls.CheckBox or RadioButton, "toggle");
        if (input is Switch s) s.IsToggled = !s.IsToggled;
        else if (input is InputKit.Shared.Controls.CheckBox c) c.IsChecked = !c.IsChecked;
        else if (input is RadioButton r) r.IsChecked = true;
    });

    public string Pick(string picker, string item) => Run(() =>
    {
        NoModal();
        var input = FindInput(picker, n => n is Picker or Dropdown or DatePickerField, "pick from");
        if (input is DatePickerField df)
        {
            if (!DateTime.TryParse(item, System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), out var date))
                throw new HeadlessDeviceException($"'{item}' is not a date (dd.MM.yyyy)");
            df.Date = date;
            return;
        }
        var items = input switch
        {
            Picker p => (p.ItemsSource ?? (System.Collections.IList)p.Items).Cast<object>().ToList(),
            Dropdown d => d.ItemsSource?.Cast<object>().ToList() ?? [],
            _ => []
        };
        var found = items.FirstOrDefault(o => string.Equals(o?.ToString(), item, StringComparison.OrdinalIgnoreCase))
            ?? items.FirstOrDefault(o => o?.ToString()?.Contains(item, StringComparison.OrdinalIgnoreCase) == true)
            ?? throw new HeadlessDeviceException($"'{item}' is not among: {string.Join(", ", items)}");
        if (input is Picker pk) pk.SelectedIndex = items.IndexOf(found);
        else ((Dropdown)input).SelectedItem = found;
    });

    public string Scan(string kind, string value)
    {
        var format = kind.ToLowerInvariant() switch
        {
            "ean13" => BarcodeFormats.Ean13,
            "datamatrix" => BarcodeFormats.DataMatrix,
            "qr" or "qrcode" => BarcodeFormats.QRCode,
            _ => throw new HeadlessDeviceException($"unknown code kind '{kind}' (ean13|datamatrix|qr)")
        };
        // a camera that is on screen but not switched on yet (popups enable it after a short delay) gets a few seconds
        for (var until = DateTime.UtcNow.AddSeconds(3); ; WaitIdle())
        {
            var cameras = UiLoop.Invoke(() => Roots().SelectMany(r => Walk(r)).Select(n => n.Element).OfType<CameraView>().ToList());
            if (cameras.Count == 0) throw new HeadlessDeviceException("no camera on screen");
            var camera = cameras.FirstOrDefault(c => UiLoop.Invoke(() => c.CameraEnabled));
            if (camera != null)
                return Run(() => camera.SendDetectionFinished(new BarcodeResult { DisplayValue = value, RawValue = value, BarcodeFormat = format }));
            if (DateTime.UtcNow > until) throw new HeadlessDeviceException("the camera on screen is not enabled");
        }
    }

    public string Answer(string button) => Run(() =>
    {
        if (Overlays.Dialogs.Count == 0) throw new HeadlessDeviceException("no dialog is open");
        AnswerTop(button);
    });

    // Android back: cancels a dialog (its last button), closes a dismissable popup, else goes to the page (NavigationPage pops).
    public string Back() => Run(() =>
    {
        if (Modal() is { } d) d.Answer(d.Buttons.Count > 0 ? d.Buttons[^1] : null);
        else if (Overlays.Popups.Count > 0)
        {
            if (Overlays.Popups[^1] is Popup popup && popup.CanBeDismissedByTappingOutsideOfPopup) _ = popup.CloseAsync(null);
        }
        else Overlays.CurrentPage?.SendBackButtonPressed();
    });

    public string Rotate() => Run(() => HeadlessDeviceState.SetOrientation(
        HeadlessDeviceState.Orientation == DisplayOrientation.Landscape ? DisplayOrientation.Portrait : DisplayOrientation.Landscape));

    public string Offline() => Run(() => HeadlessDeviceState.IsOnline = false);

    public string Online() => Run(() => HeadlessDeviceState.IsOnline = true);

    public string Screen()
    {
        WaitIdle();
        var screen = UiLoop.Invoke(Render);
        // a spinner with no dialog or popup over it: an answer is still on its way, so the screen is not settled yet
        bool Busy() => screen.Contains("(busy)") && UiLoop.Invoke(() => Overlays.Dialogs.Count + Overlays.Popups.Count) == 0;
        for (var until = DateTime.UtcNow + Max; Busy() && DateTime.UtcNow < until; screen = UiLoop.Invoke(Render))
        {
            Thread.Sleep(100);
            WaitIdle();
        }
        return screen;
    }

    public void Quit() => WaitIdle();

    // ---- running commands -------------------------------------------------------------------------------------------

    string Run(Action action)
    {
        Exception error = null;
        // what is not on screen yet may still come (an animation, a slow first run): look again for a few seconds
        for (var until = DateTime.UtcNow.AddSeconds(3); ; Thread.Sleep(100), WaitIdle())
        {
            error = null;
            UiLoop.Invoke(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
                return 0;
            });
            if (error is not HeadlessDeviceException || DateTime.UtcNow > until) break;
        }
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
        return Screen();
    }

    // Idle: the loop queue stayed empty for a while, async handlers still running had a longer quiet time, no HTTP request is in flight,
    // and no work the app started off the loop is queued or running.
    void WaitIdle()
    {
        var until = DateTime.UtcNow + Max;
        TimeSpan Left() => until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero;
        var sawWork = false; // a request or other work off the loop was seen: a response is still read and parsed after the request ends
        while (Left() > TimeSpan.Zero)
        {
            UiLoop.WaitForIdle(sawWork ? BusyQuiet : Quiet, Left());
            // a request that began and ended unseen since the last wait (a refused connection) is handled off the loop too
            if (!sawWork && Volatile.Read(ref _httpStarted) != _httpStartedSeen) { sawWork = true; continue; }
            if (Volatile.Read(ref _httpActive) > 0 || Volatile.Read(ref _offLoop) > 0 || ThreadPool.PendingWorkItemCount > 0) { sawWork = true; Thread.Sleep(20); continue; }
            if (UiLoop.PendingOperations > 0) UiLoop.WaitForIdle(BusyQuiet, Left());
            if (Volatile.Read(ref _httpActive) == 0) { _httpStartedSeen = Volatile.Read(ref _httpStarted); return; }
        }
    }

    static void WatchHttp()
    {
        if (_httpListener != null) return;
        _httpListener = new MeterListener
        {
            InstrumentPublished = (instrument, listener) =>
            {
                if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                    listener.EnableMeasurementEvents(instrument);
            }
        };
        _httpListener.SetMeasurementEventCallback<long>((_, value, _, _) => { Interlocked.Add(ref _httpActive, (int)value); if (value > 0) Interlocked.Increment(ref _httpStarted); });
        _httpListener.Start();
    }

    // ---- what is on screen --------------------------------------------------------------------------------------------

    record Node(Element Element, Node Parent, bool Enabled);

    Page ShownPage()
    {
        var page = Overlays.CurrentPage;
        while (page is NavigationPage nav && nav.GetVisualChildren()?.FirstOrDefault() is Page inner) page = inner;
        return page;
    }

    // Where a tap lands: the top popup first, then the page (a dialog is handled before).
    IEnumerable<Element> Roots()
    {
        if (Overlays.Popups.Count > 0) yield return Overlays.Popups[^1];
        if (ShownPage() is Page page) yield return page;
    }

    static bool Shown(Element e) => e is not VisualElement v || v.IsVisible && v.Opacity > 0
        && !(v.WidthRequest > 0 && v.TranslationX <= -v.WidthRequest) && Math.Abs(v.TranslationX) < 1000 && Math.Abs(v.TranslationY) < 2000;

    static IEnumerable<Element> Children(Element e) => e.GetVisualChildren() ?? [];

    // Visible elements in screen order, each with its visual parent.
    static IEnumerable<Node> Walk(Element e, Node parent = null)
    {
        if (!Shown(e)) yield break;
        var node = new Node(e, parent, (parent?.Enabled ?? true) && (e is not VisualElement v || v.IsEnabled));
        yield return node;
        foreach (var c in Children(e))
            foreach (var n in Walk(c, node)) yield return n;
    }

    static string Flat(string s) => s?.Replace("\r\n", " / ").Replace("\n", " / ").Trim();

    static bool Enabled(Node n) => n.Enabled && !(n.Element is Button { Command: { } cmd } b && !cmd.CanExecute(b.CommandParameter));

    static string Glyph(ImageSource source) => source is FontImageSource f && !string.IsNullOrEmpty(f.Glyph)
        ? "icon " + string.Join("", f.Glyph.Select(ch => ((int)ch).ToString("X4"))) : "image";

    static string FieldName(Element e, string title, string placeholder) =>
        !string.IsNullOrEmpty(title) ? title
        : placeholder?.Any(char.IsLetter) == true ? placeholder
        : !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : placeholder ?? "";

    static string Selected(object item) => item?.ToString() ?? "—";

    // One line for a control, "" for things not printed, null for containers.
    static string Leaf(Node n) => n.Element switch
    {
        Label l => Flat(l.Text) ?? "",
        Button b => $"[{Flat(b.Text)}]" + (Enabled(n) ? "" : " (disabled)"),
        ImageButton ib => $"[{(string.IsNullOrEmpty(ib.StyleId) ? Glyph(ib.Source) : ib.StyleId)}]" + (Enabled(n) ? "" : " (disabled)"),
        Entry en => $"field {FieldName(en, null, en.Placeholder)}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : Flat(en.Text))}",
        TextField tf => $"field {FieldName(tf, tf.Title, null)}: {(tf.IsPassword ? new string('*', tf.Text?.Length ?? 0) : Flat(tf.Text))}",
        DatePickerField df => $"date {FieldName(df, df.Title, null)}: {df.Date:dd.MM.yyyy}",
        Picker p => $"picker {FieldName(p, p.Title, null)}: {Selected(p.SelectedItem)}",
        Dropdown d => $"picker {FieldName(d, null, d.Placeholder)}: {Selected(d.SelectedItem)}",
        Stepper s => $"stepper: {s.Value}",
        Switch s => s.IsToggled ? "(on)" : "(off)",
        InputKit.Shared.Controls.CheckBox c => $"{Flat(c.Text)} ({(c.IsChecked ? "on" : "off")})".TrimStart(),
        RadioButton r => $"{Flat(r.Text)} ({(r.IsChecked ? "on" : "off")})".TrimStart(),
        ActivityIndicator a => a.IsRunning ? "(busy)" : "",
        ProgressBar pb => $"progress {pb.Progress:P0}",
        CameraView cam => cam.CameraEnabled ? "(camera on)" : "(camera off)",
        Image or BoxView => "",
        _ => null
    };

    static bool IsList(Element e) => e is ItemsView or ListView;

    static bool HasItems(Element e) => (e switch
    {
        ItemsView iv => iv.ItemsSource,
        ListView lv => lv.ItemsSource,
        _ => null
    })?.Cast<object>().Any() == true;

    static void Render(Node n, List<string> lines, string indent)
    {
        var leaf = Leaf(n);
        if (leaf != null)
        {
            if (leaf.Length > 0) lines.Add(indent + leaf);
            return;
        }
        if (n.Element is DataGrid grid)
        {
            string Cells(IEnumerable<View> views) => string.Join(" | ", views.Where(Shown).Select(v =>
            {
                var cell = new List<string>();
                Render(new Node(v, n, n.Enabled), cell, "");
                return string.Join(" ", cell);
            }));
            if (grid.HeaderViews.Count > 0) lines.Add(indent + Cells(grid.HeaderViews));
            foreach (var row in grid.Rows) lines.Add(indent + "- " + Cells(row));
            if (grid.Rows.Count == 0 && grid.EmptyView is { } empty && Shown(empty)) Render(new Node(empty, n, n.Enabled), lines, indent);
            if (grid.Content is { } content && Shown(content)) Render(new Node(content, n, n.Enabled), lines, indent);
            return;
        }
        var kids = Children(n.Element).Where(Shown).Select(c => new Node(c, n, n.Enabled && (c is not VisualElement v || v.IsEnabled))).ToList();
        if (IsList(n.Element) && HasItems(n.Element))
        {
            foreach (var k in kids)
            {
                var block = new List<string>();
                Render(k, block, "");
                if (block.Count == 0) block.Add("(item)");
                lines.Add(indent + "- " + block[0]);
                lines.AddRange(block.Skip(1).Select(l => indent + "  " + l));
            }
            return;
        }
        // neighbours side by side (in one grid row, in a horizontal stack) that are all single lines go on one line
        var rows = new List<List<Node>>();
        foreach (var k in kids)
            if (rows.Count > 0 && (n.Element is HorizontalStackLayout || n.Element is Grid && Grid.GetRow(rows[^1][0].Element) == Grid.GetRow(k.Element)))
                rows[^1].Add(k);
            else rows.Add([k]);
        foreach (var run in rows)
        {
            var row = n.Element is Grid ? run.OrderBy(k => Grid.GetColumn(k.Element)).ToList() : run;
            var leaves = row.Select(Leaf).ToList();
            if (row.Count > 1 && leaves.All(l => l != null))
            {
                var joined = string.Join(" ", leaves.Where(l => l.Length > 0));
                if (joined.Length > 0) lines.Add(indent + joined);
            }
            else foreach (var k in row) Render(k, lines, indent);
        }
    }

    string Render()
    {
        var lines = new List<string>();
        var page = ShownPage();
        if (page == null) return "(no page)";
        var flags = (HeadlessDeviceState.Orientation == DisplayOrientation.Landscape ? " (landscape)" : "") + (HeadlessDeviceState.IsOnline ? "" : " (offline)");
        lines.Add($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} =={flags}");
        Render(new Node(page, null, page.IsEnabled), lines, "");
        foreach (var popup in Overlays.Popups)
        {
            var body = new List<string>();
            if (Shown(popup)) Render(new Node(popup, null, true), body, "");
            Frame(lines, "popup", body);
        }
        foreach (var d in Overlays.Dialogs)
        {
            var body = new List<string>();
            if (!string.IsNullOrEmpty(d.Title)) body.Add(Flat(d.Title));
            if (!string.IsNullOrEmpty(d.Message)) body.Add(Flat(d.Message));
            if (d.Kind == "prompt") body.Add($"field: {d.Input}");
            if (d.Buttons.Count > 0) body.Add(string.Join("  ", d.Buttons.Where(b => b != null).Select(b => $"[{b}]")));
            Frame(lines, d.Kind, body);
        }
        return string.Join(Environment.NewLine, lines);
    }

    static void Frame(List<string> lines, string title, List<string> body)
    {
        lines.Add($"+--- {title} ---");
        lines.AddRange(body.Select(l => "| " + l));
        lines.Add("+---");
    }

    // ---- finding what a command targets ----------------------------------------------------------------------------------

    static IEnumerable<string> Keys(Element e)
    {
        if (!string.IsNullOrEmpty(e.StyleId)) yield return e.StyleId;
        var text = e switch
        {
            Label l => l.Text,
            Button b => b.Text,
            ImageButton ib => Glyph(ib.Source),
            Entry en => en.Placeholder,
            TextField tf => tf.Title,
            DatePickerField df => df.Title,
            Picker p => p.Title,
            Dropdown d => d.Placeholder,
            InputKit.Shared.Controls.CheckBox c => c.Text,
            RadioButton r => r.Text,
            _ => null
        };
        if (!string.IsNullOrEmpty(text)) yield return Flat(text);
    }

    static bool Matches(Node n, string text) => Keys(n.Element).Any(k => k.Contains(text, StringComparison.OrdinalIgnoreCase));

    // The list item (child of a list) that holds n.
    static Element Item(Node n)
    {
        for (var c = n; c?.Parent != null; c = c.Parent)
            if (IsList(c.Parent.Element)) return c.Element;
        return null;
    }

    // Exact matches (text or x:Name) first, then case-insensitive containment; the first that `pick` accepts wins.
    // "X @ Y" looks for X only inside the list items that show Y.
    (Node, T) Find<T>(string target, Func<Node, T> pick, string verb) where T : class
    {
        var nodes = Roots().SelectMany(r => Walk(r)).ToList();
        var at = target.IndexOf(" @ ", StringComparison.Ordinal);
        if (at >= 0)
        {
            var row = target[(at + 3)..].Trim();
            var items = nodes.Where(n => Matches(n, row)).Select(Item).Where(i => i != null).ToHashSet();
            if (items.Count == 0) throw new HeadlessDeviceException($"no list item shows \"{row}\"");
            nodes = nodes.Where(n => items.Contains(Item(n))).ToList();
            target = target[..at];
        }
        target = target.Trim();
        bool Exact(Node n) => Keys(n.Element).Any(k => string.Equals(k, target, StringComparison.OrdinalIgnoreCase));
        var candidates = nodes.Where(Exact).Concat(nodes.Where(n => !Exact(n) && Matches(n, target))).ToList();
        if (candidates.Count == 0) throw new HeadlessDeviceException($"nothing on screen matches \"{target}\"");
        foreach (var c in candidates)
            if (pick(c) is T found) return (c, found);
        throw new HeadlessDeviceException($"\"{target}\" is on screen but there is nothing to {verb} there");
    }

    // A field by its x:Name, title or placeholder, or the first such field after a label with that text.
    Element FindInput(string target, Func<Element, bool> isInput, string verb)
    {
        var nodes = Roots().SelectMany(r => Walk(r)).ToList();
        var (node, input) = Find(target, n =>
        {
            if (isInput(n.Element)) return n.Element;
            var i = nodes.FindIndex(o => o.Element == n.Element);
            return nodes.Skip(i + 1).FirstOrDefault(o => isInput(o.Element))?.Element;
        }, verb);
        var inputNode = nodes.First(o => o.Element == input);
        if (!Enabled(inputNode) || input is InputKit.Shared.Controls.CheckBox { IsDisabled: true })
            throw new HeadlessDeviceException($"\"{target}\" is disabled");
        return input;
    }

    // What tapping `n` does: the first activatable element from it up to the page.
    static Action Activation(Node n, string target)
    {
        for (Node cur = n, child = null; cur != null; child = cur, cur = cur.Parent)
        {
            Action act = cur.Element switch
            {
                Button b => b.SendClicked,
                ImageButton ib => ib.SendClicked,
                Switch s => () => s.IsToggled = !s.IsToggled,
                InputKit.Shared.Controls.CheckBox c when !c.IsDisabled => () => c.IsChecked = !c.IsChecked,
                RadioButton r => () => r.IsChecked = true,
                Expander x when child != null && child.Element == x.Header => x.SendHeaderTapped,
                SelectableItemsView cv when child != null && cv.SelectionMode != SelectionMode.None && HasItems(cv) =>
                    () => cv.SelectItem(child.Element.BindingContext),
                ListView lv when child != null && HasItems(lv) => () => lv.SendItemTapped(child.Element.BindingContext),
                View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap => () => tap.SendTapped(v),
                _ => null
            };
            if (act == null) continue;
            if (!Enabled(cur)) return () => throw new HeadlessDeviceException($"\"{target}\" is disabled");
            return act;
        }
        return null;
    }

    static Dialog Modal() => Overlays.Dialogs.LastOrDefault(d => d.Kind is "alert" or "sheet" or "prompt");

    static void NoModal()
    {
        if (Modal() is { } d) throw new HeadlessDeviceException($"the {d.Kind} is open; answer it first");
    }

    static void AnswerTop(string button)
    {
        var d = Modal() ?? Overlays.Dialogs[^1];
        var b = d.Buttons.FirstOrDefault(x => string.Equals(x, button.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? d.Buttons.FirstOrDefault(x => x?.Contains(button.Trim(), StringComparison.OrdinalIgnoreCase) == true)
            ?? throw new HeadlessDeviceException($"the {d.Kind} has no button \"{button}\" (buttons: {string.Join(", ", d.Buttons)})");
        d.Answer(b);
    }

    // ---- console ------------------------------------------------------------------------------------------------------

    public static void RunConsole(Func<MauiApp> createApp)
    {
        Console.InputEncoding = Console.OutputEncoding = System.Text.Encoding.UTF8;
        var dir = Environment.GetEnvironmentVariable("GALNOTIX_DEVICE_DIR");
        if (string.IsNullOrEmpty(dir))
            dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galnotix-device");
        var device = Start(createApp, dir);
        Console.WriteLine(device.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            var space = line.IndexOf(' ');
            var cmd = (space < 0 ? line : line[..space]).ToLowerInvariant();
            var rest = space < 0 ? "" : line[(space + 1)..].Trim();
            if (cmd == "quit") break;
            Console.WriteLine($"> {line}");
            try
            {
                var (a, b) = Split(rest);
                Console.WriteLine(cmd switch
                {
                    "tap" => device.Tap(Unquote(rest)),
                    "type" => device.Type(a, Unquote(b)),
                    "toggle" => device.Toggle(Unquote(rest)),
                    "pick" => device.Pick(a, Unquote(b)),
                    "scan" => device.Scan(a, b),
                    "answer" => device.Answer(Unquote(rest)),
                    "back" => device.Back(),
                    "rotate" => device.Rotate(),
                    "offline" => device.Offline(),
                    "online" => device.Online(),
                    "screen" => device.Screen(),
                    _ => throw new HeadlessDeviceException(
                        "commands: tap <text>, type <field> <text>, toggle <x>, pick <picker> <item>, scan <ean13|datamatrix|qr> <value>, answer <button>, back, rotate, offline, online, screen, quit")
                });
            }
            catch (Exception e)
            {
                Console.WriteLine($"! {e.Message}");
            }
        }
        device.Quit();
        Console.Out.Flush();
        Environment.Exit(0);
    }

    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;

    // First argument (quoted "..." when it has spaces) and the rest of the line.
    static (string, string) Split(string s)
    {
        if (s.StartsWith('"') && s.IndexOf('"', 1) is var end and > 0)
            return (s[1..end], s[(end + 1)..].Trim());
        var space = s.IndexOf(' ');
        return space < 0 ? (s, "") : (s[..space], s[(space + 1)..].Trim());
    }
}
