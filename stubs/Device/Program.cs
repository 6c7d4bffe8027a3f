// Stand-in for the phone: starts the app the way Android does ([Application], then the MainLauncher
// activity), then reads one command a line from standard input and after each prints what the user now
// sees. The app's own console output and log go to standard error; the screens go to standard output.
//   dotnet run --project stubs/Device -- [--data DIR] [--cameras N]
// Commands: screen, tap ID, type ID TEXT, button positive|negative|neutral, choose N, item ID N,
// hold ID N, menu ID, back, date YYYY-MM-DD, allow, deny, camera FILE, scan [TEXT], draw X,Y X,Y ...,
// push TYPE JSON, notification N [ACTION], network on|off, location LAT LON, wait MS, quit.
using System;

static class Program
{
    static int Main(string[] args)
    {
        string data = "device-data";
        int cameras = 2;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--cameras" && i + 1 < args.Length && int.TryParse(args[i + 1], out var n)) { cameras = n; i++; }
            else { Console.Error.WriteLine("usage: SolleTec.Device [--data DIR] [--cameras N]"); return 2; }
        }
        var screen = Console.Out;
        Console.SetOut(Console.Error);
        using var device = new StandIn.Device(data, cameras, typeof(SolleTec.Droid.MainActivity).Assembly);
        device.Start();
        screen.WriteLine(device.Screen());
        screen.Flush();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            screen.WriteLine();
            screen.WriteLine("> " + line);
            if (line == "quit") break;
            screen.WriteLine(device.Run(line));
            screen.Flush();
        }
        return 0;
    }
}
