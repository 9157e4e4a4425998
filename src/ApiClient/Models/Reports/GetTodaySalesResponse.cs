/*
 * Holds a status and an array of per-branch rows with receipt counts by payment kind, totals for
 * sales, positions and discounts, and return counts and sums.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetTodaySalesResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int branchID { get; set; }
        /// <summary>
        /// qntChecksAll is a separate field from the cash, cashless and FTS counts; this class does
        /// not check that they add up.
        /// </summary>
        public int qntChecksAll { get; set; }
        public int qntChecksCash { get; set; }
        public int qntChecksCashless { get; set; }
        public int qntChecksFTS { get; set; }
        public double sumSales { get; set; }
        public int qntChecksPosAll { get; set; }
        public double sumDiscount { get; set; }
        public int qntReturnPayer { get; set; }
        public double sumReturnPayer { get; set; }
      }

    }
}
