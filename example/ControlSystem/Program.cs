using System;

namespace ControlSystem
{
    /// <summary>
    /// The start: "dotnet run --project example/ControlSystem -- Kitchen Office" makes one device
    /// module per name (two when none are given), then reads input lines until the end of input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var system = new ControlSystem(args.Length > 0 ? args : new[] { "Kitchen", "Office" });
            system.Output += Console.WriteLine;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                try { system.Input(line); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }
    }
}
