// Stand-in for the MSP430 evaluation board, not the board's firmware: it plays the board's serial
// protocol on standard input and output, to be run behind socat, for example
//   socat PTY,link=COM5,raw,echo=0 EXEC:'dotnet Board.dll EvalBoard 2.6 1/DP83TG720/4 011F0010=0005'
// Arguments: board name, software version, then PHYs as <id>/<type>/<revision> and starting register
// values as <key>=<value>, where the key is PPMMRRRR (MMD extended) or PPRRRR (simple, extended).
// Registers it was not given start at 0000. A message is what arrives before a short pause.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

var input = Console.OpenStandardInput();
var output = Console.OpenStandardOutput();
var registers = new Dictionary<string, string>();
var phys = new List<string[]>();
foreach (var arg in args.Skip(2))
{
    if (arg.Contains('=')) registers[arg.Split('=')[0].ToUpper()] = arg.Split('=')[1].ToUpper();
    else phys.Add(arg.Split('/'));
}

var chunks = new BlockingCollection<string>();
new Thread(() =>
{
    var buffer = new byte[4096];
    int count;
    while ((count = input.Read(buffer, 0, buffer.Length)) > 0) chunks.Add(Encoding.ASCII.GetString(buffer, 0, count));
    chunks.CompleteAdding();
}) { IsBackground = true }.Start();

void Send(string text)
{
    var bytes = Encoding.ASCII.GetBytes(text);
    lock (output) { output.Write(bytes, 0, bytes.Length); output.Flush(); }
}

string NextMessage()
{
    if (!chunks.TryTake(out var message, Timeout.Infinite)) return null;
    while (chunks.TryTake(out var more, 50)) message += more;
    return message;
}

string Value(string key) => registers.TryGetValue(key, out var value) ? value : "0000";

string message;
while ((message = NextMessage()) != null)
{
    if (message == "i")
    {
        var lines = new List<string> { "Board: " + args[0], "SoftwareRevision: " + args[1], "DIPSwitchposition: 0:1",
            "BoardRevision: B", "Mode: Managed", "SchematicRevision: 3" };
        foreach (var phy in phys)
            lines.AddRange(new[] { "PHYID: " + phy[0], "PHYType: " + phy[1], "PHYRevision: " + phy[2] });
        lines.Add("End of identification");
        Send(string.Join("\n", lines) + "\n");
    }
    else if (message == "t")
    {
        Send("All manufacturers accepted\n");
    }
    else if (message.EndsWith("/") && message.Length > 2)
    {
        // ^/ carries PP MM RRRR [VVVV], =/ and */ carry PP RRRR [VVVV].
        var body = message.Substring(0, message.Length - 2).ToUpper();
        int keyLength = message.EndsWith("^/") ? 8 : 6;
        if (body.Length != keyLength && body.Length != keyLength + 4) continue;
        var key = body.Substring(0, keyLength);
        if (body.Length > keyLength) registers[key] = body.Substring(keyLength);
        Send(Value(key));
    }
    else if (message == "D")
    {
        // Header: <count> <step ms> <PHY id> <write count>, then the writes, then the polled registers.
        var header = NextMessage().Split(' ');
        var phy = header[2].PadLeft(2, '0');
        for (int i = 0; i < int.Parse(header[3]); i++)
        {
            var write = NextMessage().ToUpper().Split(' ');
            registers[phy + write[0] + write[1]] = write[2];
        }
        var polled = Enumerable.Range(0, int.Parse(header[0])).Select(_ => phy + NextMessage().ToUpper().Replace(" ", "")).ToList();
        int step = int.Parse(header[1]);
        string stop;
        do
        {
            Send(string.Join(" ", polled.Select(Value)) + "\n");
        } while (!chunks.TryTake(out stop, step) || !stop.Contains('X'));
    }
}
