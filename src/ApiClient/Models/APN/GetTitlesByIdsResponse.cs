/*
 * Holds only an array of entries, each carrying one integer naklTitleID.
 */
namespace galnotix.ApiClient.ApiModels.APN
{
    public class GetTitlesByIdsResponse
    { 
      public Item[] items { get; set; }
    
      public class Item
      {
        public int naklTitleID { get; set; }
      }

    }
}
