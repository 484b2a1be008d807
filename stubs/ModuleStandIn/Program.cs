// Stand-in for an Obdario module (hardware), as a console program: see README.md.
using System;

namespace ModuleStandIn
{
    /// <summary>
    /// Parses the options (usage text and exit code 2 on error), then runs the module until Enter.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            ModuleOptions options;
            try
            {
                options = ModuleOptions.Parse(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("Usage: ModuleStandIn ModuleType Interaction Wireless [--Field value ...], see README.md");
                return 2;
            }

            using (var module = new Module(options))
            {
                module.Start();
                Console.WriteLine("{0} {1} {2} listening on {3}:{4}. Enter ends it.",
                    options.ModuleType, options.Interaction, options.Wireless, options.Address, options.Port);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
