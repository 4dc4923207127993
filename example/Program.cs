// The start: does the logic engine's part for one node through NodeHost.
// dotnet run --project example -- <NodeClass> [Port=value ...], then lines on standard input:
// Port=value (an input telegram), wait <milliseconds> (advance the clock), localize <language> <key>.
using System;
using System.Globalization;
using fenrania.logic.Selsatia;
using LogicModule.Host;

if (args.Length == 0)
{
    Console.WriteLine("usage: <NodeClass> [Port=value ...]");
    return 1;
}
var host = new NodeHost(typeof(PIController).Assembly, args[0]);
host.OutputSet += (port, value) => Console.WriteLine(port + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
for (int n = 1; n < args.Length; n++)
{
    var assignment = args[n];
    Try(() => host.Set(Port(assignment), Value(assignment)));
}
host.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', 3);
    Try(() =>
    {
        if (words[0] == "wait")
        {
            host.Advance(TimeSpan.FromMilliseconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
        }
        else if (words[0] == "localize")
        {
            Console.WriteLine(host.Node.Localize(words[1], words[2]));
        }
        else
        {
            host.Send(Port(line), Value(line));
        }
    });
}
return 0;

// Runs one step; a refused one prints an error and the run goes on.
static void Try(Action step)
{
    try
    {
        step();
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}

static string Port(string assignment)
{
    return assignment.Contains('=') ? assignment.Substring(0, assignment.IndexOf('=')) : throw new FormatException("expected Port=value or a command");
}

static string Value(string assignment)
{
    return assignment.Substring(assignment.IndexOf('=') + 1);
}
