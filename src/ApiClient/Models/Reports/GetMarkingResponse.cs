/*
 * Holds a status and an array of per-branch rows with integer counts of unresolved DM items and
 * supplier notices, their earliest dates, and a diffDataQnt count.
 */
namespace galnotix.ApiClient.ApiModels.Reports
{
    public class GetMarkingResponse
    { 
      public string status { get; set; }
      public Item[] items {get;set;}
    
      public class Item
      {
        public int branchID { get; set; }
        /// <summary>
        /// dateActualRemains and the three minDate fields are plain strings; this class does no
        /// date parsing.
        /// </summary>
        public string dateActualRemains { get; set; }
        public int qntNotDisposeDM { get; set; }
        public int qntNotConfirmedDM { get; set; }
        public int qntErrorDM { get; set; }
        public int qntNotifSupplier { get; set; }
        public string minDateNotConfirmedDM { get; set; }
        public string minDateErrorDM { get; set; }
        public string minDateNotifSupplier { get; set; }
        public int diffDataQnt { get; set; }
      }

    }
}
