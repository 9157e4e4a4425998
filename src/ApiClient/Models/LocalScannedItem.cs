/*
 * One scan entry: type and data text, regId and naklDataId defaulting to -1, a nullable barcode
 * and addedAmount defaulting to 1.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class LocalScannedItem
    {
        public string type { get; set; }
        public string data { get; set; }
        public int regId { get; set; } = -1;
        public long naklDataId { get; set; } = -1;
        public string? barcode { get; set; }
        public double addedAmount { get; set; } = 1.0;
    }
}
