/*
 * Holds an array of entries, each pairing naklTitleID and naklDataID integers with free-form type
 * and data strings.
 */
namespace galnotix.ApiClient.ApiModels.APN
{
    public class SaveDataToAPNRequestModel
    { 
      public Item[] items { get; set; }
    
      public class Item
      {
        public int naklTitleID { get; set; }
        public int naklDataID { get; set; }
        public string type { get; set; }
        public string data { get; set; }
      }

    }
}
