// Stand-in for Microsoft.AppCenter.Crashes (headless, see README): a tracked error is written to stderr.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine("Crashes.TrackError: " + exception);
    }
}
