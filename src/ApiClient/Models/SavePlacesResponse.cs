/*
 * Holds a status and an array of storage places, each with an integer id, name, optional integer
 * type and goods count.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class SavePlacesReponse
    { 
      public string status { get; set; }
      public Item[] items { get; set; }
    
      public class Item
      {
        public int savePlaceId { get; set; }
        public string savePlaceName { get; set; }
        /// <summary>
        /// Nullable, so a missing type stays null instead of becoming 0.
        /// </summary>
        public int? savePlaceType { get; set; }
        public int qntGoods { get; set; }
      }

    }
}
