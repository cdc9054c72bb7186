// Starts the stand-in printer of StandInPrinter.cs from the command line:
//   dotnet run --project stubs/PrinterStandIn -- [--role receipt|label] [--port 9100]
//       [--mac 00:11:22:33:44:55] [--name NAME] [--record FILE] [--no-discovery]
//       [--identification TEXT] [--model NAME] [--cover-open] [--paper-empty] [--paper-near-end]
using System;
using System.Threading;

namespace PrinterStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var printer = new StandInPrinter();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--role": printer.Role = args[++i]; break;
                    case "--port": printer.Port = int.Parse(args[++i]); break;
                    case "--mac": printer.Mac = args[++i]; break;
                    case "--name": printer.Name = args[++i]; break;
                    case "--record": printer.RecordFile = args[++i]; break;
                    case "--no-discovery": printer.Discovery = false; break;
                    case "--identification": printer.Identification = args[++i]; break;
                    case "--model": printer.ModelName = args[++i]; break;
                    case "--cover-open": printer.CoverOpen = true; break;
                    case "--paper-empty": printer.PaperEmpty = true; break;
                    case "--paper-near-end": printer.PaperNearEnd = true; break;
                    default: throw new ArgumentException("Unknown argument: " + args[i]);
                }
            }
            printer.RecordToConsole = true;
            printer.Start();
            Console.WriteLine("stand-in " + printer.Role + " printer on 127.0.0.1:" + printer.Port + (printer.Discovery ? ", discovery on UDP 3337 and 48781" : ""));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
