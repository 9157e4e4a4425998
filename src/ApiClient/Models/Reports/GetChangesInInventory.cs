/*
 * Holds a status and an array of per-branch rows combining integer week counts, double quantities
 * and retail sums, and two boolean flags.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetChangesInInventory
    { 
      public string status { get; set; }
      public Item[] items{get;set;}
    
      public class Item
      {
        public int branchID { get; set; }
        /// <summary>
        /// week4All is stored separately from week1 through week4; nothing here adds them up or
        /// checks them against each other.
        /// </summary>
        public int week4All { get; set; }
        public int week1 { get; set; }
        public int week2 { get; set; }
        public int week3 { get; set; }
        public int week4 { get; set; }
        /// <summary>
        /// The uQnt and sum fields are doubles, unlike the integer week counts, so they can hold
        /// fractional values.
        /// </summary>
        public double uQntNoMove { get; set; }
        public double sumRoznNoMove { get; set; }
        public double uQntBalanceRemains { get; set; }
        public double sumRoznuQntBalanceRemains { get; set; }
        public bool isUseAutoOrder { get; set; }
        public double oborotRozn { get; set; }
        public double ostRoznForBegin { get; set; }
        public double ostRoznForEnd { get; set; }
        public double TKOday { get; set; }
        /// <summary>
        /// isASNA_BDN_Need is a flag, while the two surplus fields below it carry the matching
        /// quantity and sum as doubles.
        /// </summary>
        public bool isASNA_BDN_Need { get; set; }
        public double surplusuQntASNA_BDN_Need { get; set; }
        public double surplusSumRoznASNA_BDN_Need { get; set; }
      }

    }
}
