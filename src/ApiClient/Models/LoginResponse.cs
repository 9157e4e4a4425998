/*
 * Holds a status string and a sessionId string.
 */
namespace galnotix.ApiClient.ApiModels
{
    public class LoginResponse
    { 
      public string status { get; set; }
      public string sessionId {  get; set; }
    }
}
