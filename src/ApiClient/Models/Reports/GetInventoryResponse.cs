/*
 * Holds a status and an array of per-branch rows: a typePharmacy string, two integer counts, and
 * double quantity and sum pairs for expiring and expired srokG.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetInventoryResponse
    { 
      public string status { get; set; }
      public Item[] items {get;set;}
    
      public class Item
      {
        public int branchID { get; set; }
        public string typePharmacy { get; set; }
        public int qntNeedAssort { get; set; }
        public int qntExcessPriceJV { get; set; }
        /// <summary>
        /// uQntBrak has a quantity but no matching sum field, unlike the srokG quantities below.
        /// </summary>
        public double uQntBrak { get; set; }
        public double uQntExpiringSrokG { get; set; }
        public double sumRoznExpiringSrokG { get; set; }
        public double uQntExpiredSrokG { get; set; }
        public double sumRoznExpiredSrokG { get; set; }
      }

    }
}
