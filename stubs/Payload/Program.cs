// Stand-in for the packaged installers the setup runs (the VC++ redistributable and the telemetry
// client), which are Windows programs: it accepts their quiet-install switches and fails on any
// other switch with ERROR_INVALID_PARAMETER, as they do.
using System;
using System.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        var known = new[] { "/install", "/quiet", "/norestart" };
        var unknown = args.Where(a => !known.Contains(a.ToLowerInvariant())).ToList();
        if (unknown.Any())
        {
            Console.Error.WriteLine("Unknown switch: " + string.Join(" ", unknown));
            return 87;
        }

        Console.WriteLine(AppDomain.CurrentDomain.FriendlyName + " installed.");
        return 0;
    }
}
