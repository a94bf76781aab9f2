// A plain device stand-in, not the controller: starts DeviceStandIn on UDP and, with --serial, on a
// serial line (e.g. one end of a socat pty pair).
// Usage: dotnet run --project stubs/DeviceStandIn -- [address] [port] [--serial <device-path>] [--trace]
using Stubs;

string address = "127.0.0.1";
int port = 8802;
string serialPath = null;
bool trace = false;
var plain = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--serial" && i + 1 < args.Length) serialPath = args[++i];
    else if (args[i] == "--trace") trace = true;
    else plain.Add(args[i]);
}
if (plain.Count > 0) address = plain[0];
if (plain.Count > 1) port = int.Parse(plain[1]);

using var device = new DeviceStandIn(address, port);
if (trace) device.Trace = (request, answer) => Console.WriteLine($"{request.TrimEnd('\r')} -> {answer}");
device.Start();
Console.WriteLine($"Device stand-in listening on udp://{address}:{device.Port}");
if (serialPath != null)
{
    device.StartSerial(serialPath);
    Console.WriteLine($"Device stand-in answering on serial {serialPath}");
}
Console.WriteLine("Ctrl+C to stop.");
Thread.Sleep(Timeout.Infinite);
