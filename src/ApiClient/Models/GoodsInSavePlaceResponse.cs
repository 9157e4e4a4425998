/*
 * Holds a status string and an array of goods entries with ids, product name and insert date text.
 */
using System.Text.Json.Serialization;

namespace galnotix.ApiClient.ApiModels
{
    public class GoodsInSavePlaceResponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int productInSavePlaceId { get; set; }
        public int regId { get; set; }
        public string productName { get; set; }
        public string dateInsert { get; set; }
        /// <summary>
        /// Skipped by System.Text.Json in both directions, so after deserialization it keeps its
        /// initializer value of false.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected { get; set; } = false;
      }

    }
}
