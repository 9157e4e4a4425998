// Stand-in for the pharmacy backend (see README): the 24 endpoints the app's ApiClient calls and the update manifest, computed from data.json.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace galnotix.Backend;

public sealed class BackendServer : IDisposable
{
    static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonSerializerOptions In = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };

    readonly WebApplication _app;
    readonly Dictionary<string, HashSet<int>> _sessions = new();
    DateTime? _today;

    public BackendData Data { get; }
    public int Port { get; private set; }
    public string BaseAddress => $"http://127.0.0.1:{Port}/";
    public DateTime Today { get => _today ?? DateTime.Today; set => _today = value.Date; }

    BackendServer(BackendData data, int port)
    {
        Data = data;
        foreach (var q in data.QrSessions)
            _sessions[q.Token] = q.Code switch
            {
                269 => q.Ids.ToHashSet(),
                911 => data.Inventories.Where(i => q.Ids.Contains(i.InventoryTitleId)).Select(i => i.BranchId).ToHashSet(),
                _ => data.Invoices.Where(i => q.Ids.Contains(i.NaklTitleID)).Select(i => i.BranchId).ToHashSet(),
            };
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        _app = builder.Build();
        Map();
    }

    public static BackendServer Start(int port, string? dataPath = null)
    {
        dataPath ??= Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location)!, "data.json");
        var server = new BackendServer(JsonSerializer.Deserialize<BackendData>(File.ReadAllText(dataPath), In)!, port);
        server._app.StartAsync().GetAwaiter().GetResult();
        server.Port = new Uri(server._app.Urls.First()).Port;
        return server;
    }

    public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();
    public void Stop() => _app.StopAsync().GetAwaiter().GetResult();
    public void Dispose() { Stop(); _app.DisposeAsync().AsTask().GetAwaiter().GetResult(); }

    sealed class Req
    {
        public HttpContext Http = null!;
        public HashSet<int> Branches = null!;
        public string Body = "";
        public string Str(string name) => Http.Request.Query[name].ToString();
        public int? Int(string name) => int.TryParse(Str(name), out var v) ? v : null;
        public bool Can(int branchId) => Branches.Contains(branchId);
    }

    static object Ok() => new { status = "0" };
    static object Fail(string status = "1") => new { status, items = Array.Empty<object>() };

    void Get(string path, Func<Req, object> f) => _app.MapGet(path, (HttpContext c) => Handle(c, "", f));
    void Post(string path, Func<Req, object> f)
    {
        Func<HttpContext, Task<IResult>> h = async c => Handle(c, await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync(), f);
        _app.MapPost(path, h);
    }

    IResult Handle(HttpContext c, string body, Func<Req, object> f)
    {
        lock (Data)
        {
            if (!_sessions.TryGetValue(c.Request.Headers["WebApiSession"].ToString(), out var branches))
                return Results.Json(Fail("3"), Out);
            return Results.Json(f(new Req { Http = c, Branches = branches, Body = body }), Out);
        }
    }

    DateTime D(int offset) => Today.AddDays(offset);
    string Ds(int? offset) => offset is int o ? D(o).ToString("yyyy-MM-dd") : "1900-01-01";
    int Offset(DateTime d) => (int)(d.Date - Today).TotalDays;
    Product P(int regId) => Data.Products.FirstOrDefault(p => p.RegId == regId);
    Batch B(long naklDataId) => Data.Batches.FirstOrDefault(b => b.NaklDataId == naklDataId);
    static double R2(double v) => Math.Round(v, 2);
    static string Clean(string s) => (s ?? "").Replace("\u001D", "").Trim();

    // EAN-13: a product barcode. DataMatrix: GTIN-14 after AI 01 (GS removed), matched to the product GTIN or to the EAN-13 it wraps.
    List<Product> Resolve(string raw)
    {
        var c = Clean(raw);
        string gtin = c.Length >= 16 && c.StartsWith("01") && c.Substring(2, 14).All(char.IsDigit) ? c.Substring(2, 14)
            : c.Length == 14 && c.All(char.IsDigit) ? c : null;
        return Data.Products.Where(p => p.Ean13.Contains(c) || gtin != null && (p.Gtin == gtin || gtin[0] == '0' && p.Ean13.Contains(gtin[1..]))).ToList();
    }

    List<int> BranchIds(Req r) => r.Str("branchIds").Split(',').Select(s => int.TryParse(s, out var v) ? v : 0)
        .Where(v => v != 0 && r.Can(v)).Distinct().ToList();

    object Report(Req r, Func<int, object> row) => new { status = "0", items = BranchIds(r).Select(row).ToList() };

    IEnumerable<Check> Checks(int b, int from, int to) => Data.Checks.Where(c => c.BranchId == b && c.Day >= from && c.Day <= to);
    double Revenue(int b, int from, int to) => Checks(b, from, to).Sum(c => c.Total) - Data.Returns.Where(x => x.BranchId == b && x.Day >= from && x.Day <= to).Sum(x => x.Total);
    // Realized markup: retail minus wholesale of the lines sold, less the check discounts.
    double Markup(int b, int from, int to) => Checks(b, from, to).Sum(c => c.Lines.Sum(l => l.SumRozn - l.SumOpt) - c.Discount);
    double Plan(int b, int from, int to, Func<Plan, double> f) => Enumerable.Range(from, to - from + 1)
        .Sum(d => Data.Plans.Where(p => p.BranchId == b && p.FromDay <= d && d <= p.ToDay).Sum(f));
    double Sold(int b, int regId, int from) => Checks(b, from, 0).Sum(c => c.Lines.Where(l => l.RegId == regId).Sum(l => l.Qty));
    // Stock value at retail at the end of day d: today's stock plus retail of sales after d, less retail of accepted invoices dated after d.
    double StockAt(int b, int d) => Data.Batches.Where(x => x.BranchId == b).Sum(x => x.Remains * x.PriceRozn)
        + Checks(b, d + 1, 0).Sum(c => c.Lines.Sum(l => l.SumRozn))
        - Data.Invoices.Where(i => i.BranchId == b && i.Accepted && i.DocDate > d).Sum(i => i.Lines.Sum(l => l.Qnt * l.PriceRozn));

    object PlanFact(int b, Func<Plan, double> plan, Func<int, int, double> fact)
    {
        int week = -(((int)Today.DayOfWeek + 6) % 7), month = 1 - Today.Day;
        return new
        {
            branchID = b,
            todayPlan = (int)Math.Round(Plan(b, 0, 0, plan)),
            yesterdayPlan = (int)Math.Round(Plan(b, -1, -1, plan)),
            yesterdayFact = (int)Math.Round(fact(-1, -1)),
            thisWeekPlan = (int)Math.Round(Plan(b, week, 0, plan)),
            thisWeekFact = (int)Math.Round(fact(week, 0)),
            thisMonthToDatePlan = (int)Math.Round(Plan(b, month, 0, plan)),
            thisMonthToDateFact = (int)Math.Round(fact(month, 0)),
        };
    }

    // Matches an acceptance scan to an invoice line through the scanned product.
    InvoiceLine Line(Invoice inv, string data)
    {
        var ids = Resolve(data).Select(p => p.RegId).ToList();
        return inv.Lines.FirstOrDefault(l => ids.Contains(l.RegId));
    }

    static HashSet<string> Declared(Invoice i) => i.Lines.SelectMany(l => l.Dm).Select(Clean).ToHashSet();
    static IEnumerable<Scan> DmScans(Invoice i) => i.Scans.Where(s => s.Type == "datamatrix");
    static int DiffLines(Invoice i) => i.Lines.Count(l => i.Scans.Count(s => s.Line == l.NaklDataID) != l.Qnt);

    double Scanned(Inventory inv, long naklDataId) => inv.Scans.Where(s => s.Line == naklDataId).Sum(s => s.Amount);

    static string Mm(IEnumerable<int> days, Func<int?, string> f) => days.Any() ? f(days.Min()) : f(null);

    void Map()
    {
        _app.MapGet("/updates/weldavo.json", (HttpContext c) =>
        {
            lock (Data)
                return Results.Json(new
                {
                    versionCode = Data.Update.VersionCode, latestVersion = Data.Update.LatestVersion,
                    apkUrl = $"{c.Request.Scheme}://{c.Request.Host}/updates/weldavo-2.apk",
                    releaseNotes = Data.Update.ReleaseNotes, forceUpdate = Data.Update.ForceUpdate,
                }, Out);
        });
        _app.MapGet("/updates/weldavo-2.apk", () =>
        {
            var bytes = new byte[256 * 1024];
            var head = Encoding.UTF8.GetBytes($"PK galnotix stand-in update {Data.Update.LatestVersion} (versionCode {Data.Update.VersionCode})\n");
            for (int i = 0; i < bytes.Length; i++) bytes[i] = i < head.Length ? head[i] : (byte)(i % 251);
            return Results.Bytes(bytes, "application/vnd.android.package-archive", "weldavo-2.apk");
        });

        _app.MapGet("/Login", (HttpContext c) =>
        {
            lock (Data)
            {
                var q = c.Request.Query;
                int.TryParse(q["customerId"], out var id);
                var user = Data.Users.FirstOrDefault(u => u.CustomerId == id && q["password"].ToString() == u.Password);
                if (user == null) return Results.Json(new { status = "1", sessionId = "" }, Out);
                var token = Guid.NewGuid().ToString("N");
                _sessions[token] = user.Branches.ToHashSet();
                return Results.Json(new { status = "0", sessionId = token }, Out);
            }
        });

        Get("/Mobile/GoodsByBarcode", r =>
        {
            var b = r.Int("branchId") ?? 0;
            if (!r.Can(b)) return Fail();
            var items = Resolve(r.Str("barcode")).Where(p => Data.Batches.Any(x => x.BranchId == b && x.RegId == p.RegId))
                .Select(p => new { regId = p.RegId, productName = p.Name, fabr = p.Fabr }).ToList();
            return new { status = items.Count > 0 ? "0" : "2", items };
        });

        Get("/Mobile/Branches", r => new
        {
            status = "0",
            items = Data.Branches.Where(b => r.Can(b.BranchId)).Select(b => new { branchId = b.BranchId, branchName = b.BranchName, address = b.Address }).ToList(),
        });

        Get("/Mobile/GetRevenue", r => Report(r, b => PlanFact(b, p => p.Revenue, (f, t) => Revenue(b, f, t))));
        Get("/Mobile/GetRealizedMarkup", r => Report(r, b => PlanFact(b, p => p.Markup, (f, t) => Markup(b, f, t))));

        Get("/Mobile/GetInventory", r =>
        {
            var months = r.Int("monthBeforeExpiration") ?? 0;
            if (months < 1) return Fail();
            int limit = Offset(Today.AddMonths(months));
            return Report(r, b =>
            {
                var stock = Data.Batches.Where(x => x.BranchId == b && x.Remains > 0).ToList();
                var expiring = stock.Where(x => x.SrokG is int s && s >= 0 && s < limit).ToList();
                var expired = stock.Where(x => x.SrokG is int s && s < 0).ToList();
                return new
                {
                    branchID = b,
                    typePharmacy = Data.Branches.First(x => x.BranchId == b).TypePharmacy,
                    qntNeedAssort = Data.Products.Count(p => p.Mandatory && !stock.Any(x => x.RegId == p.RegId)),
                    qntExcessPriceJV = stock.Count(x => P(x.RegId) is { IsJVNLP: true, MaxRetailPriceJV: double m } && x.PriceRozn > m),
                    uQntBrak = R2(stock.Where(x => x.IsBrak && !x.BrakProcessed).Sum(x => x.Remains)),
                    uQntExpiringSrokG = R2(expiring.Sum(x => x.Remains)),
                    sumRoznExpiringSrokG = R2(expiring.Sum(x => x.Remains * x.PriceRozn)),
                    uQntExpiredSrokG = R2(expired.Sum(x => x.Remains)),
                    sumRoznExpiredSrokG = R2(expired.Sum(x => x.Remains * x.PriceRozn)),
                };
            });
        });

        Get("/Mobile/GetPersonalOrders", r =>
        {
            var days = r.Int("daysForMTO") ?? 0;
            if (days < 1) return new { status = "1" };
            var ids = BranchIds(r);
            var orders = Data.PersonalOrders.Where(o => ids.Contains(o.BranchId) && o.Day > -days).ToList();
            return new
            {
                status = "0",
                data = new
                {
                    qnt = ids.Select(b => new
                    {
                        branchID = b,
                        all = orders.Count(o => o.BranchId == b),
                        sale = orders.Count(o => o.BranchId == b && o.Status == "issued"),
                        expired = orders.Count(o => o.BranchId == b && o.Status == "expired"),
                        disable = orders.Count(o => o.BranchId == b && o.Status == "cancelled"),
                    }).ToList(),
                    orders = orders.Select(o => new
                    {
                        branchID = o.BranchId, name = P(o.RegId)?.Name ?? "", isDistrInt = o.IsDistr ? 1 : 0, id = o.Id, count = o.Count,
                        perc = o.SumOpt > 0 ? R2((o.SumRozn - o.SumOpt) / o.SumOpt * 100) : 0, sumRozn = o.SumRozn, sumOpt = o.SumOpt,
                    }).ToList(),
                },
            };
        });

        // Discrepancies count over invoices that are accepted or have scans: a line differs when its scan count is not its quantity.
        Get("/Mobile/GetReceipts", r => Report(r, b =>
        {
            var open = Data.Invoices.Where(i => i.BranchId == b && !i.Accepted).ToList();
            var checkedInv = Data.Invoices.Where(i => i.BranchId == b && (i.Accepted || i.Scans.Count > 0)).ToList();
            return new
            {
                branchID = b,
                qntUnaccepted = open.Count,
                minDateUnaccepted = open.Count > 0 ? Ds(open.Min(i => i.DocDate)) : "",
                sumRoznUnaccepted = R2(open.Sum(i => i.Lines.Sum(l => l.Qnt * l.PriceRozn))),
                qntDiffNakl = checkedInv.Count(i => DiffLines(i) > 0 || i.Scans.Any(s => s.Line == null)),
                qntDiffPos = checkedInv.Sum(DiffLines),
            };
        }));

        Get("/Mobile/GetMarking", r => Report(r, b =>
        {
            var inv = Data.Invoices.Where(i => i.BranchId == b).ToList();
            var notConfirmed = inv.Where(i => Declared(i).Except(DmScans(i).Select(s => s.Data)).Any()).Select(i => i.DocDate).ToList();
            var error = inv.Where(i => DmScans(i).Any(s => !Declared(i).Contains(s.Data))).Select(i => i.DocDate).ToList();
            var notif = Data.SupplierNotifications.Where(n => n.BranchId == b && !n.Processed).Select(n => n.Day).ToList();
            var codes = Data.MarkCodes.Where(m => m.BranchId == b).ToList();
            return new
            {
                branchID = b,
                dateActualRemains = Ds(Data.Branches.First(x => x.BranchId == b).RemainsSyncDay),
                qntNotDisposeDM = codes.Count(m => m.State == "prepared"),
                qntNotConfirmedDM = notConfirmed.Count,
                qntErrorDM = error.Count,
                qntNotifSupplier = notif.Count,
                minDateNotConfirmedDM = Mm(notConfirmed, Ds),
                minDateErrorDM = Mm(error, Ds),
                minDateNotifSupplier = Mm(notif, Ds),
                diffDataQnt = codes.Count(m => m.State == "stock" && !m.InRegistry),
            };
        }));

        Get("/Mobile/GetTodaySales", r => Report(r, b =>
        {
            var checks = Checks(b, 0, 0).ToList();
            var returns = Data.Returns.Where(x => x.BranchId == b && x.Day == 0).ToList();
            return new
            {
                branchID = b,
                qntChecksAll = checks.Count,
                qntChecksCash = checks.Count(c => c.Payment == "cash"),
                qntChecksCashless = checks.Count(c => c.Payment == "card"),
                qntChecksFTS = checks.Count(c => c.Payment == "sbp"),
                sumSales = R2(checks.Sum(c => c.Total)),
                qntChecksPosAll = checks.Sum(c => c.Lines.Count),
                sumDiscount = R2(checks.Sum(c => c.Discount)),
                qntReturnPayer = returns.Count,
                sumReturnPayer = R2(returns.Sum(x => x.Total)),
            };
        }));

        // SumCumulativeTotal = the bonus accrued on the cashier's checks in the period.
        Get("/Mobile/GetCashierStatistics", r =>
        {
            if (!DateTime.TryParseExact(r.Str("dateStart"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var s)
                || !DateTime.TryParseExact(r.Str("dateEnd"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var e))
                return Fail();
            if (s > e) (s, e) = (e, s);
            return new
            {
                status = "0",
                items = BranchIds(r).SelectMany(b => Checks(b, Offset(s), Offset(e)).GroupBy(c => c.UserId).Select(g => new
                {
                    UserID = g.Key,
                    UserName = Data.Cashiers.FirstOrDefault(x => x.UserId == g.Key)?.Name ?? "",
                    BranchID = b,
                    AverageCheck = R2(g.Average(c => c.Total)),
                    CashSum = R2(g.Sum(c => c.Total)),
                    AverageCheckPos = R2(g.Average(c => c.Lines.Count)),
                    SumCumulativeTotal = R2(g.Sum(c => c.Bonus)),
                })).ToList(),
            };
        });

        // Weeks: week1 is the oldest of the last four; a week's figure is the fall of the stock value over it.
        // Excess over the norm (packs sold in the last daysForBalanceRemains days) is counted in packs.
        Get("/Mobile/GetChangesInInventory", r =>
        {
            int noMove = r.Int("daysNoMove") ?? 0, norm = r.Int("daysForBalanceRemains") ?? 0;
            if (noMove <= 0 || norm <= 0) return Fail();
            return Report(r, b =>
            {
                var branch = Data.Branches.First(x => x.BranchId == b);
                var goods = Data.Batches.Where(x => x.BranchId == b && x.Remains > 0).GroupBy(x => x.RegId)
                    .Select(g => (p: P(g.Key), packs: g.Sum(x => x.Remains), value: g.Sum(x => x.Remains * x.PriceRozn))).ToList();
                var still = goods.Where(g => Sold(b, g.p.RegId, 1 - noMove) == 0).ToList();
                var excess = goods.Select(g => (g.p, packs: Math.Max(0, g.packs - Sold(b, g.p.RegId, 1 - norm)), price: g.value / g.packs))
                    .Where(g => g.packs > 0).ToList();
                var asna = branch.IsASNA_BDN_Need ? excess.Where(g => g.p.Asna).ToList() : new();
                var w = Enumerable.Range(0, 5).Select(k => StockAt(b, -28 + 7 * k)).ToArray();
                double turnover = Checks(b, -27, 0).Sum(c => c.Lines.Sum(l => l.SumRozn));
                return new
                {
                    branchID = b,
                    week4All = (int)Math.Round(w[0] - w[4]),
                    week1 = (int)Math.Round(w[0] - w[1]),
                    week2 = (int)Math.Round(w[1] - w[2]),
                    week3 = (int)Math.Round(w[2] - w[3]),
                    week4 = (int)Math.Round(w[3] - w[4]),
                    uQntNoMove = R2(still.Sum(g => g.packs)),
                    sumRoznNoMove = R2(still.Sum(g => g.value)),
                    uQntBalanceRemains = R2(excess.Sum(g => g.packs)),
                    sumRoznuQntBalanceRemains = R2(excess.Sum(g => g.packs * g.price)),
                    isUseAutoOrder = branch.IsUseAutoOrder,
                    oborotRozn = R2(turnover),
                    ostRoznForBegin = R2(w[0]),
                    ostRoznForEnd = R2(w[4]),
                    TKOday = turnover > 0 ? R2((w[0] + w[4]) / 2 / (turnover / 28)) : 0,
                    isASNA_BDN_Need = branch.IsASNA_BDN_Need,
                    surplusuQntASNA_BDN_Need = R2(asna.Sum(g => g.packs)),
                    surplusSumRoznASNA_BDN_Need = R2(asna.Sum(g => g.packs * g.price)),
                };
            });
        });

        Get("/Mobile/GetNaklData", r =>
        {
            var inv = Data.Invoices.FirstOrDefault(i => i.NaklTitleID == r.Int("naklTitleID") && r.Can(i.BranchId));
            if (inv == null) return Fail("2");
            return new
            {
                status = "0",
                items = inv.Lines.Select(l => P(l.RegId)).Zip(inv.Lines, (p, l) => new
                {
                    productName = p.Name, fabr = p.Fabr, isMark = p.IsMark, seria = l.Seria, srokG = Ds(l.SrokG),
                    barcode = p.Ean13.FirstOrDefault() ?? p.Gtin, qnt = l.Qnt, price = l.Price,
                }).ToList(),
            };
        });

        Post("/Mobile/GetTitlesByIds", r =>
        {
            var ids = JsonNode.Parse(r.Body)?["items"]?.AsArray().Select(n => (int?)n?["naklTitleID"] ?? 0).ToList() ?? new();
            return new
            {
                status = "0",
                items = ids.Select(id => Data.Invoices.FirstOrDefault(i => i.NaklTitleID == id && r.Can(i.BranchId))).Where(i => i != null)
                    .Select(i => new { naklTitleID = i.NaklTitleID, docNumber = i.DocNumber, customer = i.Customer, docDate = Ds(i.DocDate) }).ToList(),
            };
        });

        // A save replaces the stored scans of each invoice it names with the scans it sends (the page sends its whole scanned list each time).
        // Every scan is stored against the line of its product (or none); a DataMatrix sent twice counts once. A successful save marks the invoice accepted.
        Post("/Mobile/AddDataToAPN", r =>
        {
            var status = "0";
            var named = new HashSet<Invoice>();
            foreach (var n in JsonNode.Parse(r.Body)?["items"]?.AsArray() ?? new JsonArray())
            {
                var inv = Data.Invoices.FirstOrDefault(i => i.NaklTitleID == ((int?)n?["naklTitleID"] ?? 0) && r.Can(i.BranchId));
                if (inv == null) { status = "1"; continue; }
                if (named.Add(inv)) inv.Scans.Clear();
                var type = ((string)n["type"] ?? "").ToLowerInvariant();
                var data = Clean((string)n["data"]);
                if (type == "datamatrix" && inv.Scans.Any(s => s.Data == data)) continue;
                inv.Scans.Add(new Scan { Type = type, Data = data, Line = Line(inv, data)?.NaklDataID });
                inv.Accepted = true;
            }
            return new { status };
        });

        Get("/Mobile/SavePlaces", r =>
        {
            var b = r.Int("branchId") ?? 0;
            if (!r.Can(b)) return Fail();
            return new
            {
                status = "0",
                items = Data.SavePlaces.Where(s => s.BranchId == b).Select(s => new
                {
                    savePlaceId = s.SavePlaceId, savePlaceName = s.Name, savePlaceType = s.Type, qntGoods = Data.PlaceGoods.Count(g => g.SavePlaceId == s.SavePlaceId),
                }).ToList(),
            };
        });

        Get("/Mobile/AddSavePlace", r =>
        {
            int b = r.Int("branchId") ?? 0, type = r.Int("savePlaceType") ?? -1;
            var name = r.Str("savePlaceName").Trim();
            var parent = r.Int("parentSavePlaceId");
            if (!r.Can(b) || name == "" || type is < 0 or > 2 || parent != null && !Data.SavePlaces.Any(s => s.SavePlaceId == parent && s.BranchId == b))
                return new { status = "1" };
            Data.SavePlaces.Add(new SavePlace { SavePlaceId = Data.SavePlaces.Select(s => s.SavePlaceId).DefaultIfEmpty(300).Max() + 1, BranchId = b, Name = name, Type = type, ParentId = parent });
            return Ok();
        });

        SavePlace Place(Req r) => Data.SavePlaces.FirstOrDefault(s => s.SavePlaceId == r.Int("savePlaceId") && r.Can(s.BranchId));

        Get("/Mobile/DeleteSavePlace", r =>
        {
            var place = Place(r);
            if (place == null) return new { status = "1" };
            Data.SavePlaces.Remove(place);
            Data.PlaceGoods.RemoveAll(g => g.SavePlaceId == place.SavePlaceId);
            foreach (var s in Data.SavePlaces.Where(s => s.ParentId == place.SavePlaceId)) s.ParentId = null;
            return Ok();
        });

        Get("/Mobile/EditSavePlace", r =>
        {
            var place = Place(r);
            var name = r.Str("savePlaceName").Trim();
            var type = r.Int("savePlaceType") ?? -1;
            if (place == null || name == "" || type is < 0 or > 2) return new { status = "1" };
            place.Name = name;
            place.Type = type;
            return Ok();
        });

        Get("/Mobile/GoodsInSavePlace", r =>
        {
            var place = Place(r);
            if (place == null) return Fail();
            return new
            {
                status = "0",
                items = Data.PlaceGoods.Where(g => g.SavePlaceId == place.SavePlaceId).Select(g => new
                {
                    productInSavePlaceId = g.Id, regId = g.RegId, productName = P(g.RegId)?.Name ?? "", dateInsert = Ds(g.Day),
                }).ToList(),
            };
        });

        Get("/Mobile/AddProductToSavePlace", r =>
        {
            var place = Place(r);
            var regId = r.Int("regId") ?? 0;
            if (place == null || P(regId) == null || Data.PlaceGoods.Any(g => g.SavePlaceId == place.SavePlaceId && g.RegId == regId)) return new { status = "1" };
            Data.PlaceGoods.Add(new PlaceGood { Id = Data.PlaceGoods.Select(g => g.Id).DefaultIfEmpty(3000).Max() + 1, SavePlaceId = place.SavePlaceId, RegId = regId, Day = 0 });
            return Ok();
        });

        Get("/Mobile/DeleteProductFromSavePlace", r =>
        {
            var place = Place(r);
            var regId = r.Int("regId") ?? 0;
            if (place == null || Data.PlaceGoods.RemoveAll(g => g.SavePlaceId == place.SavePlaceId && g.RegId == regId) == 0) return new { status = "1" };
            return Ok();
        });

        // Rows are the expected batches; scans of a known product that was not expected show as extra rows (naklDataId 0, totalAmount 0).
        Get("/Mobile/GetDataFromInventory", r =>
        {
            var inv = Data.Inventories.FirstOrDefault(i => i.InventoryTitleId == r.Int("inventoryTitleId") && r.Can(i.BranchId));
            if (inv == null) return Fail("2");
            var rows = inv.Items.Select(i => (b: B(i.NaklDataId), i.TotalAmount)).Select(x => new
            {
                regId = x.b.RegId, tovName = P(x.b.RegId).Name, fabr = P(x.b.RegId).Fabr, priceRozn = x.b.PriceRozn, naklDataId = x.b.NaklDataId,
                srokG = Ds(x.b.SrokG), seria = x.b.Seria, scannedAmount = Math.Round(Scanned(inv, x.b.NaklDataId), 5), totalAmount = x.TotalAmount,
                barcode = P(x.b.RegId).Ean13.FirstOrDefault() ?? "", GTIN = P(x.b.RegId).Gtin ?? "", ratio = P(x.b.RegId).Ratio,
            }).ToList();
            rows.AddRange(inv.Scans.Where(s => s.Line == null && s.RegId != null).GroupBy(s => s.RegId.Value).Select(g => new
            {
                regId = g.Key, tovName = P(g.Key).Name, fabr = P(g.Key).Fabr, priceRozn = Data.Batches.FirstOrDefault(x => x.RegId == g.Key && x.BranchId == inv.BranchId)?.PriceRozn ?? 0,
                naklDataId = 0L, srokG = Ds(null), seria = "", scannedAmount = Math.Round(g.Sum(s => s.Amount), 5), totalAmount = 0.0,
                barcode = P(g.Key).Ean13.FirstOrDefault() ?? "", GTIN = P(g.Key).Gtin ?? "", ratio = P(g.Key).Ratio,
            }));
            return new { status = "0", branchId = inv.BranchId, items = rows };
        });

        // A scan goes to the row the phone named, else to its product's first row still short of its total (else its first row),
        // else it is kept as a surplus. Amount: addedAmount when sent and non-zero, else 1 pack; a DataMatrix already stored is ignored.
        Post("/Mobile/AddDataToInventory", r =>
        {
            var inv = Data.Inventories.FirstOrDefault(i => i.InventoryTitleId == r.Int("inventoryTitleId") && r.Can(i.BranchId));
            if (inv == null || inv.Closed) return new { status = "2" };
            JsonNode body;
            try { body = JsonNode.Parse(r.Body); } catch (JsonException) { return new { status = "1" }; }
            foreach (var n in body?["items"]?.AsArray() ?? new JsonArray())
            {
                var type = ((string)n?["type"] ?? "").ToLowerInvariant();
                var data = Clean((string)n?["data"]);
                if (type == "datamatrix" && inv.Scans.Any(s => s.Type == "datamatrix" && s.Data == data)) continue;
                var named = (long?)n?["naklDataId"] ?? 0;
                var amount = (double?)n?["addedAmount"] ?? 0;
                var row = inv.Items.FirstOrDefault(i => named > 0 && i.NaklDataId == named);
                var products = Resolve(data).Select(p => p.RegId).ToList();
                if (row == null)
                {
                    var rows = inv.Items.Where(i => products.Contains(B(i.NaklDataId).RegId)).ToList();
                    row = rows.FirstOrDefault(i => Scanned(inv, i.NaklDataId) < i.TotalAmount) ?? rows.FirstOrDefault();
                }
                inv.Scans.Add(new Scan
                {
                    Type = type, Data = data, Line = row?.NaklDataId, Amount = amount != 0 ? amount : 1,
                    RegId = row != null ? B(row.NaklDataId).RegId : products.Cast<int?>().FirstOrDefault(),
                });
            }
            return Ok();
        });
    }
}
