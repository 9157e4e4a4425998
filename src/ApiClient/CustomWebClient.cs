/*
 * Sets the Timeout, in milliseconds, on each WebRequest this WebClient creates; the default of
 * 100000 ms is 100 seconds.
 */
using System.Net;

namespace galnotix.ApiClient;

public class CustomWebClient : WebClient
{
    public int Timeout { get; set; } = 100000;

    protected override WebRequest GetWebRequest(Uri address)
    {
        var request = base.GetWebRequest(address);
        if (request != null) request.Timeout = Timeout;
        return request;
    }
}
