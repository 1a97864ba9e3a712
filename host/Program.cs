/*
 * Drives the app from the console. It starts HostApp on the folder named by BELNONO_DATA, or
 * "data", with the first argument as the opening link. It then runs each line of standard input as
 * a command until input ends or "quit" arrives. A command's exception is printed as an error line
 * and the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belnono.Host
{
    /// <summary>
    /// Starts the app with the link it was opened with (first argument), then takes commands, one
    /// a line: press TEXT, toggle TEXT, back, enter PLACEHOLDER=TEXT, answer [TEXT], link URL, tap PATH,
    /// show, quit.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments the link is null, and the app opens without one.
            var host = HostApp.Start(Environment.GetEnvironmentVariable("BELNONO_DATA") ?? "data", args.FirstOrDefault(), Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try
                {
                    Run(host, line);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.Message}");
                }
            }
        }

        static void Run(HostApp host, string line)
        {
            // The line is split at its first space only, so "press Save all" gives the command
            // "press" and the argument "Save all". A bare word gives a null argument.
            var command = line.Split(' ', 2);
            var argument = command.Length > 1 ? command[1] : null;
            switch (command[0])
            {
                case "press":
                    host.Press(argument);
                    break;
                case "toggle":
                    host.Toggle(argument);
                    break;
                case "back":
                    host.Back();
                    break;
                case "enter":
                    // "enter Name=Ann=B" types "Ann=B" into the entry "Name". Without an '=',
                    // reading parts[1] throws, and Main prints that as an error.
                    var parts = argument.Split('=', 2);
                    host.Enter(parts[0], parts[1]);
                    break;
                case "answer":
                    // This waits up to CommandTimeout for a dialog. "answer" with no text passes
                    // null, which cancels it.
                    host.NextDialog(HostApp.CommandTimeout).Answer(argument);
                    break;
                case "link":
                    host.ReceiveLink(argument);
                    break;
                case "tap":
                    host.TapNotification(new Dictionary<string, string> { ["dynamic_link_path"] = argument });
                    break;
                case "show":
                    Console.WriteLine($"shows: {string.Join(" | ", host.Texts())}");
                    break;
                case "wait":
                    // The argument is in milliseconds, 500 when absent.
                    System.Threading.Thread.Sleep(int.Parse(argument ?? "500"));
                    break;
                default:
                    Console.WriteLine($"unknown command: {line}");
                    break;
            }
        }
    }
}
