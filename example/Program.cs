// The start: runs the app's MainLauncher activity in the stand-in Android host and takes typed commands from standard input.
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Hardware.Usb;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            try
            {
                Host.Launch(typeof(DORREZO.DORREZOActivity).Assembly);
            }
            catch (Exception e)
            {
                Report(e);
                return 1;
            }
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Match words = Regex.Match(line, @"^\s*(\S+)(?:\s+(\S+))?(?:\s(.*))?$");
                if (!words.Success)
                    continue;
                try
                {
                    Execute(words.Groups[1].Value, words.Groups[2].Value, words.Groups[3].Value);
                    Host.WaitIdle();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                if (Host.Top == null)
                {
                    Console.WriteLine("the app has closed");
                    break;
                }
            }
            Environment.Exit(0);
            return 0;
        }

        static void Execute(string command, string argument, string rest)
        {
            switch (command)
            {
                case "click":
                    if (!Host.Click(argument))
                        Console.WriteLine("disabled: " + argument);
                    break;
                case "longclick":
                    if (!Host.LongClick(argument))
                        Console.WriteLine("disabled: " + argument);
                    break;
                case "type":
                    Host.Type(argument, rest);
                    break;
                case "menu":
                    Host.Menu(argument);
                    break;
                case "dialog":
                    Host.Dialog((argument + " " + rest).Trim());
                    break;
                case "pick":
                    Host.Pick(int.Parse(argument));
                    break;
                case "back":
                    Host.Back();
                    break;
                case "show":
                    Console.Write(Host.Show());
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(argument));
                    break;
                case "usb" when argument == "attach":
                    PowerMeterStandIn.Attach(rest.Trim());
                    break;
                case "usb" when argument == "detach":
                    PowerMeterStandIn.Detach();
                    break;
                default:
                    throw new ArgumentException("unknown command: " + command + " " + argument);
            }
        }

        static void Report(Exception e)
        {
            if (e is AggregateException all)
                foreach (Exception inner in all.InnerExceptions)
                    Console.WriteLine("error: " + inner.Message);
            else
                Console.WriteLine("error: " + e.Message);
        }
    }
}
