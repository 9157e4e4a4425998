/*
 * Carries a status string and an array of branch entries, each with an integer id, name and
 * address.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class BranchesReportResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int branchId { get; set; }
        public string branchName { get; set; }
        public string address { get; set; }
      }

    }
}
