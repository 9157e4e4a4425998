/*
 * Unlike the other reports, its payload sits in a data object holding two separate arrays:
 * per-branch count summaries and per-branch order rows. Both arrays carry branchID, so rows for
 * one branch can be matched across them.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetPersonalOrdersResponse
    { 
      public string status { get; set; }
      public Data data { get; set; }

      public class Data
      {
        public Qnt[] qnt { get; set; }
        public Order[] orders { get; set; }
      }
      
      public class Qnt
      {
        public int branchID { get; set; }
        /// <summary>
        /// all, sale, expired and disable are plain integer counts; nothing here requires the last
        /// three to add up to all.
        /// </summary>
        public int all { get; set; }
        public int sale { get; set; }
        public int expired { get; set; }
        public int disable { get; set; }
      }

      public class Order
      {
        public int branchID { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Typed as int rather than bool, so it holds whatever integer value it is given, not just
        /// 0 or 1.
        /// </summary>
        public int isDistrInt { get; set; }
        public int id { get; set; }
        public int count { get; set; }
        public double perc { get; set; }
        public double sumRozn { get; set; }
        public double sumOpt { get; set; }
      }
    }
}
