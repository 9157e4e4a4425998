/*
 * JSON body serialized by AddDataToInventory: an array of items, each with type, data, naklDataId
 * and an amount defaulting to 1.0.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class AddDataToInventoryRequestModel
    {
        public Item[] items { get; set; }
        public class Item
        {
            public string type { get; set; }
            public string data { get; set; }
            public long naklDataId { get; set; }
            public double addedAmount { get; set; } = 1.0;
        }
    }
}
