// Stand-in for the pharmacy backend (see README): serves BackendServer on 127.0.0.1:<args[0]> (default 5080, 0 = a free port) until stopped;
// prints its base address first. args[1] may name another data.json.
using galnotix.Backend;

using var server = BackendServer.Start(args.Length > 0 ? int.Parse(args[0]) : 5080, args.Length > 1 ? args[1] : null);
Console.WriteLine(server.BaseAddress);
server.WaitForShutdown();
