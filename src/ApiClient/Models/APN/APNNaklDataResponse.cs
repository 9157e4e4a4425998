/*
 * Holds a status string and an array of line entries, each with productName, fabr, seria, srokG
 * and barcode text, a boolean isMark flag, and float quantity and price.
 */
namespace galnotix.ApiClient.ApiModels.APN
{
    public class APNNaklDataResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public string productName { get; set; }
        public string fabr { get; set; }
        public bool isMark { get; set; }
        public string seria { get; set; }
        /// <summary>
        /// srokG is kept as raw text, not a parsed date.
        /// </summary>
        public string srokG { get; set; }
        public string barcode { get; set; }
        public float qnt { get; set; }
        public float price { get; set; }
      }

    }
}
