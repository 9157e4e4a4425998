/*
 * Single-status reply read by many of the mutating ApiClient calls.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class CommonResponse
    {
        public string status { get; set; }
    }

}
