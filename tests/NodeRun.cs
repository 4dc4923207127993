using System;
using System.Collections.Generic;
using System.Globalization;
using LogicModule.Host;

namespace fenrania.logic.Selsatia.Tests
{
    /// <summary>
    ///     A node created, configured and started through NodeHost as the example start does; every output set is
    ///     recorded as "Port=value".
    /// </summary>
    internal sealed class NodeRun
    {
        private readonly List<string> outputs = new List<string>();

        public NodeRun(string nodeClass, params string[] configuration)
        {
            // Node classes are looked up by name in the assembly that holds PIController.
            Host = new NodeHost(typeof(PIController).Assembly, nodeClass);
            foreach (var assignment in configuration)
            {
                Host.Set(Port(assignment), Value(assignment));
            }
            // Subscribed after configuration, so outputs set while configuring are not recorded;
            // InvariantCulture gives "True" and numbers without grouping.
            Host.OutputSet += (port, value) => outputs.Add(port + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
            Host.Start();
        }

        public NodeHost Host { get; }

        /// <summary>
        ///     Sends each "Port=value" as an input telegram and advances the clock for each "wait milliseconds";
        ///     returns the output sets that these caused.
        /// </summary>
        public string[] Send(params string[] lines)
        {
            // Clearing first makes each Send return only the outputs its own lines caused.
            outputs.Clear();
            foreach (var line in lines)
            {
                if (line.StartsWith("wait "))
                {
                    Host.Advance(TimeSpan.FromMilliseconds(int.Parse(line.Substring(5))));
                }
                else
                {
                    Host.Send(Port(line), Value(line));
                }
            }
            return outputs.ToArray();
        }

        private static string Port(string assignment)
        {
            // Every assignment must contain '='; the split is at the first one, so a value may
            // itself contain '='.
            return assignment.Substring(0, assignment.IndexOf('='));
        }

        private static string Value(string assignment)
        {
            return assignment.Substring(assignment.IndexOf('=') + 1);
        }
    }
}
