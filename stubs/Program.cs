// Starts the stand-ins: the backend with its sign-in pages on the first URL (default
// http://127.0.0.1:5080), and the hh.ru stand-in over HTTPS on the second (default https://127.0.0.1:8443).
using Seltefen.Stubs;

await using var server = await StubServer.StartAsync(
    args.ElementAtOrDefault(0) ?? "http://127.0.0.1:5080",
    args.ElementAtOrDefault(1) ?? "https://127.0.0.1:8443");
Console.WriteLine($"backend stand-in: {server.BackendUrl}");
Console.WriteLine($"hh.ru stand-in:   {server.HhUrl}");
await server.WaitForShutdownAsync();
