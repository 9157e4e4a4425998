/*
 * Keeps the API token in one static field and copies each token set through SetApiToken into
 * ActionLogger.CurrentSessionToken.
 */
using galnotix.Services;

namespace galnotix.Models;

public static class StaticAppData
{
    private static string _apiToken;

    public static void SetApiToken(string token)
    {
        _apiToken = token;
        ActionLogger.CurrentSessionToken = token;
    }

    public static string GetApiToken() => _apiToken;
}
