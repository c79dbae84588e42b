// Headless stand-in for the phone that hosts the app: the command line. Starts the device, prints
// the first screen, then runs one command a line from standard input until "quit" or the end.
using System;
using System.IO;
using System.Text;
using Headless;

string server = "127.0.0.1:49300", cash = null, data = Path.Combine(Path.GetTempPath(), "myOrder-device");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--server": server = args[i + 1]; break;
        case "--cash": cash = args[i + 1]; break;
        case "--data": data = args[i + 1]; break;
        default: Console.Error.WriteLine($"unknown option {args[i]} (use --server host:port --cash host:port --data DIR)"); return 2;
    }
}
Console.OutputEncoding = Encoding.UTF8;
using var device = new HeadlessDevice();
Console.Write(device.Start(server, cash, data));
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    if (line == "quit") break;
    Console.Write(device.Run(line));
}
return 0;
