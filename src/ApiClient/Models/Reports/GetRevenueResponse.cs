/*
 * Holds a status and an array of per-branch rows: today's plan, plus plan and fact pairs for
 * yesterday, this week and this month to date.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetRevenueResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int branchID { get; set; }
        /// <summary>
        /// Today has a plan but no fact field; every figure is an int.
        /// </summary>
        public int todayPlan { get; set; }
        public int yesterdayPlan { get; set; }
        public int yesterdayFact { get; set; }
        public int thisWeekPlan { get; set; }
        public int thisWeekFact { get; set; }
        public int thisMonthToDatePlan { get; set; }
        public int thisMonthToDateFact { get; set; }
      }

    }
}
