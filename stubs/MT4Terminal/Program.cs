// Stand-in for the MetaTrader 4 terminal's side of MT4Account's file protocol: it polls
// <terminal path>/experts/files/qs for the empty command files MT4Account writes
// (OP, US, UT, UP, UX, CL, CP, CN, UD, AC; the file name is the command), removes each,
// keeps the orders it opened, answers with an empty file named done.<id>.<result>.qscmd
// (done.AC.<mode>.<parameter>.<value>.qscmd for AC) in qs/done, and keeps qs/done/AccountInfo.txt
// (balance, credit, equity, profit, free margin). Account values come from MT4Terminal.exe.config.
// Start: mono MT4Terminal.exe <terminal path>; it runs until killed.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;

namespace MT4Terminal
{
    class Program
    {
        // Kept per ticket, as in the OP command: kind, instrument, volume, price, stop loss,
        // take profit, expiry, slippage, comment.
        static Dictionary<string, string[]> orders = new Dictionary<string, string[]>();
        static long nextTicket = Int64.Parse(Setting("FirstTicket"), CultureInfo.InvariantCulture);
        static string accountInfo = null;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono MT4Terminal.exe <MT4 terminal path>");
                return 1;
            }

            string qs = Path.Combine(Path.Combine(Path.Combine(args[0], "experts"), "files"), "qs");
            string done = Path.Combine(qs, "done");
            Directory.CreateDirectory(done);
            WriteAccountInfo(done);
            Console.WriteLine("MT4Terminal stand-in watching " + qs);

            while (true)
            {
                foreach (string file in Directory.GetFiles(qs, "*.qscmd"))
                {
                    string command = Path.GetFileNameWithoutExtension(file);
                    File.Delete(file);
                    string reply = Execute(command);
                    Console.WriteLine(command + " -> " + reply);
                    if (reply != null)
                        File.Create(Path.Combine(done, reply + ".qscmd")).Close();
                    WriteAccountInfo(done);
                }
                Thread.Sleep(50);
            }
        }

        static string Setting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        static double Number(string key)
        {
            return Double.Parse(Setting(key), CultureInfo.InvariantCulture);
        }

        static double Parse(string value)
        {
            return Double.Parse(value, CultureInfo.InvariantCulture);
        }

        static string Execute(string command)
        {
            string code = command.Substring(0, 2);
            if (code == "AC")
            {
                // AC-mode-parameter
                string[] ac = command.Split(new char[] { '-' }, 3);
                string value = Setting(ac[1] + "." + ac[2]) ?? Setting(ac[1]) ?? "0";
                return "done.AC." + ac[1] + "." + ac[2] + "." + value;
            }

            // The id after the code is a Guid, whose 36 characters hold dashes of their own.
            string id = command.Substring(3, 36);
            string[] args = command.Substring(40).Split(new char[] { '-' }, code == "OP" ? 9 : 2);
            return "done." + id + "." + (code == "OP" ? Open(args) : Update(code, args));
        }

        static string Open(string[] order)
        {
            bool market = order[0] == "MB" || order[0] == "MS";
            if (!market && order[0] != "PB" && order[0] != "PS")
                return "-1";
            if (market && Parse(order[2]) * Number("MarginPerLot") > FreeMargin())
                return "-1";

            string ticket = (nextTicket++).ToString(CultureInfo.InvariantCulture);
            orders.Add(ticket, order);
            return ticket;
        }

        static string Update(string code, string[] args)
        {
            string[] order;
            if (!orders.TryGetValue(args[0], out order))
                return "False";

            switch (code)
            {
                case "US": order[4] = args[1]; break;
                case "UT": order[5] = args[1]; break;
                case "UP": order[3] = args[1]; break;
                case "UX": order[6] = args[1]; break;
                case "CL":
                case "CN":
                    orders.Remove(args[0]);
                    break;
                case "CP":
                    double left = Parse(order[2]) - Parse(args[1]);
                    if (left < 0)
                        return "False";
                    order[2] = left.ToString(CultureInfo.InvariantCulture);
                    if (left == 0)
                        orders.Remove(args[0]);
                    break;
                case "UD":
                    return String.Join("_", order, 0, 7);
                default:
                    return "False";
            }
            return "True";
        }

        static double Equity()
        {
            return Number("Balance") + Number("Credit") + Number("Profit");
        }

        static double FreeMargin()
        {
            double lots = 0;
            foreach (string[] order in orders.Values)
            {
                if (order[0] == "MB" || order[0] == "MS")
                    lots += Parse(order[2]);
            }
            return Equity() - lots * Number("MarginPerLot");
        }

        static void WriteAccountInfo(string done)
        {
            string text = String.Join(Environment.NewLine, new string[] {
                Setting("Balance"), Setting("Credit"), Equity().ToString(CultureInfo.InvariantCulture),
                Setting("Profit"), FreeMargin().ToString(CultureInfo.InvariantCulture) }) + Environment.NewLine;
            // Written only when a value changes, in one write, so MT4Account reads five lines.
            if (text != accountInfo)
                File.WriteAllText(Path.Combine(done, "AccountInfo.txt"), text);
            accountInfo = text;
        }
    }
}
