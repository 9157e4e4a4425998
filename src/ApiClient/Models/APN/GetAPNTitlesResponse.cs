/*
 * Holds a status string and an array of headers, each with an integer naklTitleID and docNumber,
 * customer and docDate text.
 */
namespace galnotix.ApiClient.ApiModels.APN
{
    public class GetAPNTitlesResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int naklTitleID { get; set; }
        public string docNumber { get; set; }
        public string customer { get; set; }
        public string docDate { get; set; }
      }

    }
}
