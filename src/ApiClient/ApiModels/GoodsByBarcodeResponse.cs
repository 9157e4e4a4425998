/*
 * Reply of GoodsByBarcode: a status string plus the matched items, each carrying regId,
 * productName and fabr.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class GoodsByBarcodeResponse
    {
        public string status { get; set; }
        public Item[] items { get; set; }


        public class Item
        {
            public int regId { get; set; }
            public string productName { get; set; }
            public string fabr { get; set; }
        }
    }
}
