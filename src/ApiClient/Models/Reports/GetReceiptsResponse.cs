/*
 * Holds a status and an array of per-branch rows with unaccepted document counts, the earliest
 * date as text, a retail sum and two difference counts.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetReceiptsResponse
    { 
      public string status { get; set; }
      public Item[] items{get;set;}
    
      public class Item
      {
        public int branchID { get; set; }
        public int qntUnaccepted { get; set; }
        public string minDateUnaccepted { get; set; }
        public double sumRoznUnaccepted { get; set; }
        public int qntDiffNakl { get; set; }
        public int qntDiffPos { get; set; }
      }

    }
}
