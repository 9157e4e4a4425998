// Stand-in for the pharmacy backend (see README): the shape of data.json, kept in memory and changed by the calls.
namespace galnotix.Backend;

public class BackendData
{
    public UpdateData Update { get; set; } = new();
    public List<Branch> Branches { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<QrSession> QrSessions { get; set; } = new();
    public List<Cashier> Cashiers { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<Batch> Batches { get; set; } = new();
    public List<SavePlace> SavePlaces { get; set; } = new();
    public List<PlaceGood> PlaceGoods { get; set; } = new();
    public List<Invoice> Invoices { get; set; } = new();
    public List<Inventory> Inventories { get; set; } = new();
    public List<Check> Checks { get; set; } = new();
    public List<Return> Returns { get; set; } = new();
    public List<Plan> Plans { get; set; } = new();
    public List<PersonalOrder> PersonalOrders { get; set; } = new();
    public List<MarkCode> MarkCodes { get; set; } = new();
    public List<SupplierNotification> SupplierNotifications { get; set; } = new();
}

public class UpdateData { public int VersionCode { get; set; } public string LatestVersion { get; set; } = ""; public string ReleaseNotes { get; set; } = ""; public bool ForceUpdate { get; set; } }
public class Branch { public int BranchId { get; set; } public string BranchName { get; set; } = ""; public string Address { get; set; } = ""; public string TypePharmacy { get; set; } = ""; public bool IsUseAutoOrder { get; set; } public bool IsASNA_BDN_Need { get; set; } public int? RemainsSyncDay { get; set; } }
public class User { public int CustomerId { get; set; } public string Password { get; set; } = ""; public string Name { get; set; } = ""; public List<int> Branches { get; set; } = new(); }
public class QrSession { public int Code { get; set; } public string Token { get; set; } = ""; public List<int> Ids { get; set; } = new(); }
public class Cashier { public int UserId { get; set; } public string Name { get; set; } = ""; }
public class Product { public int RegId { get; set; } public string Name { get; set; } = ""; public string Fabr { get; set; } = ""; public List<string> Ean13 { get; set; } = new(); public string Gtin { get; set; } = ""; public bool IsMark { get; set; } public bool IsJVNLP { get; set; } public double? MaxRetailPriceJV { get; set; } public bool Mandatory { get; set; } public bool Asna { get; set; } public int Ratio { get; set; } }
public class Batch { public long NaklDataId { get; set; } public int BranchId { get; set; } public int RegId { get; set; } public string Seria { get; set; } = ""; public int? SrokG { get; set; } public double PriceOpt { get; set; } public double PriceRozn { get; set; } public double Remains { get; set; } public bool IsBrak { get; set; } public bool BrakProcessed { get; set; } }
public class SavePlace { public int SavePlaceId { get; set; } public int BranchId { get; set; } public string Name { get; set; } = ""; public int? Type { get; set; } public int? ParentId { get; set; } }
public class PlaceGood { public int Id { get; set; } public int SavePlaceId { get; set; } public int RegId { get; set; } public int Day { get; set; } }
public class Invoice { public int NaklTitleID { get; set; } public int BranchId { get; set; } public string DocNumber { get; set; } = ""; public string Customer { get; set; } = ""; public int DocDate { get; set; } public bool Accepted { get; set; } public List<InvoiceLine> Lines { get; set; } = new(); public List<Scan> Scans { get; set; } = new(); }
public class InvoiceLine { public long NaklDataID { get; set; } public int RegId { get; set; } public string Seria { get; set; } = ""; public int? SrokG { get; set; } public double Qnt { get; set; } public double Price { get; set; } public double PriceRozn { get; set; } public List<string> Dm { get; set; } = new(); }
public class Scan { public string Type { get; set; } = ""; public string Data { get; set; } = ""; public long? Line { get; set; } public int? RegId { get; set; } public double Amount { get; set; } = 1; }
public class Inventory { public int InventoryTitleId { get; set; } public int BranchId { get; set; } public int Day { get; set; } public bool Closed { get; set; } public List<InventoryItem> Items { get; set; } = new(); public List<Scan> Scans { get; set; } = new(); }
public class InventoryItem { public long NaklDataId { get; set; } public double TotalAmount { get; set; } }
public class Check { public int Id { get; set; } public int BranchId { get; set; } public int UserId { get; set; } public int Day { get; set; } public string Payment { get; set; } = ""; public double Discount { get; set; } public double Bonus { get; set; } public List<CheckLine> Lines { get; set; } = new(); public double Total => Lines.Sum(l => l.SumRozn) - Discount; }
public class CheckLine { public int RegId { get; set; } public double Qty { get; set; } public double SumRozn { get; set; } public double SumOpt { get; set; } }
public class Return { public int Id { get; set; } public int BranchId { get; set; } public int Day { get; set; } public double Total { get; set; } }
public class Plan { public int BranchId { get; set; } public int FromDay { get; set; } public int ToDay { get; set; } public double Revenue { get; set; } public double Markup { get; set; } }
public class PersonalOrder { public int Id { get; set; } public int BranchId { get; set; } public int Day { get; set; } public string Status { get; set; } = ""; public int RegId { get; set; } public int Count { get; set; } public double SumRozn { get; set; } public double SumOpt { get; set; } public bool IsDistr { get; set; } }
public class MarkCode { public string Code { get; set; } = ""; public int BranchId { get; set; } public string State { get; set; } = ""; public bool InRegistry { get; set; } }
public class SupplierNotification { public int Id { get; set; } public int BranchId { get; set; } public int Day { get; set; } public bool Processed { get; set; } }
