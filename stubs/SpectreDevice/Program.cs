// A stand-in for the spectrum-analyzer device, not the device: it listens on 127.0.0.1 so that the
// library and its example can run without the hardware.
using System;
using System.Threading;
using Spectre;

if (args.Length != 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/SpectreDevice -- PORT (0: the OS picks one)");
    return 1;
}

using var device = new DeviceStandIn(port);
Console.WriteLine($"Device stand-in listening on {device.EndPoint}");
// Serves until the process is stopped.
Thread.Sleep(Timeout.Infinite);
return 0;
