using System;
using System.Collections.Generic;
using System.IO;
using DokanNet;
using Microsoft.Win32;

namespace Mivoto
{
    /// <summary>
    /// The helper process, "Mivoto.exe /helper", that Helper4MacServer2 starts beside the program
    /// and tells, one command a line on its standard input, what the program has put up and taken
    /// down: "dokanon X"/"dokanoff X" a Dokan drive X:, "drvon X"/"drvoff X" the key
    /// Drives\X of the program's key in HKCU, "mapon P"/"mapoff P" the value P of dokannp3's Map key
    /// in HKLM (Dokannp3Remote writes both). When its input ends, because Helper4MacServer2.Stop
    /// closed it or because the program ended in any way, it takes down what is still up, so that
    /// no drive or registry entry of the program outlives it, and returns. What it does goes to its
    /// standard output (the program's debug log), what fails to its standard error (the error log).
    /// </summary>
    public class HelperCommandLoop
    {
        private const string DrivesKey = @"Software\Syvidor Inc.\Mivoto\Drives";
        private const string MapKey = @"SYSTEM\CurrentControlSet\services\dokannp3\Map";

        private readonly HashSet<string> dokans = new HashSet<string>();
        private readonly HashSet<string> drives = new HashSet<string>();
        private readonly HashSet<string> maps = new HashSet<string>();

        /// <summary>The helper's Main: commands from the standard input.</summary>
        public static void Run()
        {
            new HelperCommandLoop().Run(Console.In, Console.Out, Console.Error);
        }

        public void Run(TextReader commands, TextWriter log, TextWriter errors)
        {
            string line;
            while ((line = commands.ReadLine()) != null)
            {
                // The argument is the rest of the line: a Map value name may hold spaces.
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                var arg = parts.Length > 1 ? parts[1] : "";
                Write(log, line);
                switch (parts[0])
                {
                    case "dokanon": dokans.Add(arg); break;
                    case "dokanoff": dokans.Remove(arg); break;
                    case "drvon": drives.Add(arg); break;
                    case "drvoff": drives.Remove(arg); break;
                    case "mapon": maps.Add(arg); break;
                    case "mapoff": maps.Remove(arg); break;
                    // Sent by Helper4MacServer2.StoneOn/StoneOff, which nothing calls: no relay of the
                    // program's is started under a number, so there is nothing to take down.
                    case "stoneon":
                    case "stoneoff":
                        break;
                    default: Write(errors, "unknown command: " + line); break;
                }
            }

            foreach (var dokan in dokans)
                TakeDown("dokanoff " + dokan, log, errors, () => Dokan.Unmount(dokan[0]));
            foreach (var drive in drives)
                TakeDown("drvoff " + drive, log, errors, () =>
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(DrivesKey, true))
                        key?.DeleteSubKey(drive, false);
                });
            foreach (var map in maps)
                TakeDown("mapoff " + map, log, errors, () =>
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(MapKey, true))
                        key?.DeleteValue(map, false);
                });
        }

        private static void TakeDown(string what, TextWriter log, TextWriter errors, Action action)
        {
            try
            {
                action();
                Write(log, what);
            }
            catch (Exception ex)
            {
                Write(errors, what + ": " + ex.Message);
            }
        }

        /// <summary>
        /// The program that reads the helper's output may be gone (killed): the helper goes on.
        /// </summary>
        private static void Write(TextWriter to, string line)
        {
            try
            {
                to.WriteLine(line);
            }
            catch (Exception)
            {
            }
        }
    }
}
