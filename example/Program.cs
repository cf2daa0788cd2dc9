/*
 * Reads a mode, a source, five database settings and an optional component name and type from the
 * command line. It then runs one of three movers: an XML mover, a delayed file mover, or a file
 * mover on a worker thread that pressing Enter stops.
 */
using System;
using System.Threading;
using DataMover;
using ParserInterfaces;

namespace DataMover.Example
{
    /// <summary>
    /// Hosts the movers as a host program does:
    /// mono DataMover.Example.exe move|delayed|xml SOURCE HOST PORT DATABASE USER PASSWORD [COMPONENT] [TYPE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Seven arguments are needed: the mode, the source and the five database settings.
            // With fewer, it prints the usage and exits with 2.
            if (args.Length < 7)
            {
                Console.WriteLine("usage: DataMover.Example move|delayed|xml SOURCE HOST PORT DATABASE USER PASSWORD [COMPONENT] [TYPE]");
                return 2;
            }
            DatabaseInfo database = new DatabaseInfo
            {
                Server = args[2],
                Port = int.Parse(args[3]),
                Database = args[4],
                UserName = args[5],
                Password = args[6]
            };
            // When the eighth and ninth arguments are absent, the component defaults to Example
            // and the type to JSON.
            string component = args.Length > 7 ? args[7] : "Example";
            string compType = args.Length > 8 ? args[8] : "JSON";

            if (args[0] == "xml")
            {
                new XMLToDBMover(args[1], database) { ComponentName = component }.MoveData(compType);
                return 0;
            }

            FilesToDBMover mover = new FilesToDBMover(args[1], database) { ComponentName = component };
            mover.FillList = events => Console.WriteLine("batch of " + System.Linq.Enumerable.Count(events) + " events");
            mover.StopNotification += name => Console.WriteLine("stopped: " + name);
            if (args[0] == "delayed")
            {
                mover.MoveDataDelayed(compType);
                return 0;
            }

            // MoveData runs off the main thread so the console can wait for Enter. StopProcess is
            // set before Join, which then waits for MoveData to return.
            Thread worker = new Thread(() => mover.MoveData(compType));
            worker.Start();
            Console.WriteLine("moving; press Enter to stop");
            Console.ReadLine();
            mover.StopProcess = true;
            worker.Join();
            return 0;
        }
    }
}
