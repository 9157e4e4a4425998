/*
 * Holds a status and an array of per-user rows keyed by UserID and BranchID, with a user name and
 * four double figures: AverageCheck, CashSum, AverageCheckPos and SumCumulativeTotal.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetCashierStatisticsResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public int BranchID { get; set; }
        public double AverageCheck { get; set; }
        public double CashSum { get; set; }
        public double AverageCheckPos { get; set; }
        public double SumCumulativeTotal { get; set; }
      }

    }
}
