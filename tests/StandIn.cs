using System;
using System.Linq;
using System.Net.Sockets;
using ModuleStandIn;
using OBRELIA.Obdario.CrashRemote;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using Xunit;

// the tests share the settings (reference versions) and the stand-ins' addresses
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBRELIA.Obdario.DiagnosticTool.UnitTests
{
    /// <summary>Starts module stand-ins on loopback addresses and runs test trees against them.</summary>
    internal static class StandIn
    {
        public static SelectedModuleType Type(ModuleType module, InteractionType interaction, WirelessType wireless)
        {
            return new SelectedModuleType { ModuleType = module, InteractionType = interaction, WirelessType = wireless };
        }

        /// <summary>A module stand-in for <paramref name="type"/> on <paramref name="address"/>, port 10001.</summary>
        public static Module Start(string address, SelectedModuleType type, Action<ModuleOptions> configure = null)
        {
            // configure runs after the defaults are set, so it may change any of them, Address
            // included.
            var options = new ModuleOptions
                {
                    ModuleType = type.ModuleType.ToString(),
                    Interaction = type.InteractionType.ToString(),
                    Wireless = type.WirelessType.ToString(),
                    Address = address
                };
            if (configure != null)
                configure(options);
            var module = new Module(options);
            module.Start();
            return module;
        }

        /// <summary>The connection to a stand-in's cable, as OpenPortAction builds it for a serial port.</summary>
        public static IoControllerConnection Connect(string address)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(address, 10001);
            return new IoControllerConnection(socket) { MaxCommandTries = 3 };
        }

        /// <summary>Runs a suite over <paramref name="connection"/> as the program runs it after opening the port.</summary>
        public static TestContext Run(TestTreeEntry suite, SelectedModuleType type, IoControllerConnection connection)
        {
            var context = new TestContext(type) { Connection = connection };
            suite.Execute(context);
            return context;
        }

        public static T Step<T>(TestTreeEntry tree) where T : TestTreeEntry
        {
            // Depth first, the tree itself before its children; null when no step is of type T.
            return tree as T ?? tree.Children.Select(Step<T>).FirstOrDefault(step => step != null);
        }

        public static string Log(TestTreeEntry step)
        {
            // Joined with newlines so Assert.Contains can search the whole log at once.
            return string.Join("\n", step.LogLines);
        }

        /// <summary>The steps of a tree, depth first.</summary>
        public static TestTreeEntry[] Steps(TestTreeEntry tree)
        {
            // The tree comes first, then each child's subtree in order.
            return new[] { tree }.Concat(tree.Children.SelectMany(Steps)).ToArray();
        }
    }
}
