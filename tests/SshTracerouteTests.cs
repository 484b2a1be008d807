using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using OBRELIA.Obdario.DiagnosticTool.Properties;
using OBRELIA.Obdario.DiagnosticTool.Tests;
using OBRELIA.Obdario.DiagnosticTool.Tests.V6;
using Xunit;
using static OBRELIA.Obdario.DiagnosticTool.UnitTests.StandIn;

namespace OBRELIA.Obdario.DiagnosticTool.UnitTests
{
    /// <summary>
    /// The V6 module's SSH server for the traceroute test: Debian's OpenSSH on an address of its own, for a
    /// test user, with stubs/v6-ssh-shell as forced command and a stand-in /etc/v6.conf naming this machine.
    /// </summary>
    public sealed class V6SshServer : IDisposable
    {
        public const string Address = "127.0.0.51";
        public const string User = "mekv6test";
        public const string Password = "v6-Test-pw";

        /// <summary>
        /// A fresh Guid per fixture gives each run its own directory, which Dispose removes with
        /// everything in it.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "mek-v6-ssh-" + Guid.NewGuid().ToString("N"));
        private readonly Process _sshd;

        public V6SshServer()
        {
            Directory.CreateDirectory(_directory);
            Directory.CreateDirectory("/run/sshd"); // sshd's privilege separation directory
            // `id` exits nonzero only when the user is unknown, so the user is added once; the
            // password is set again on every run.
            if (Execute("id", User) != 0)
                Execute("useradd", "--no-create-home --shell /bin/sh " + User);
            Execute("sh", "-c \"echo " + User + ":" + Password + " | chpasswd\"");
            // sshd needs a host key, so a new ed25519 key is generated inside the private
            // directory.
            Execute("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Path.Combine(_directory, "host_key"));

            string shell = Path.Combine(_directory, "v6-ssh-shell");
            // The script is found four levels above the test output directory.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/v6-ssh-shell"), shell);
            string conf = Path.Combine(_directory, "v6.conf");
            File.WriteAllText(conf, "<Moduldaten>\n  <server>127.0.0.1</server>\n</Moduldaten>\n");
            string config = Path.Combine(_directory, "sshd_config");
            // ForceCommand runs the script with the conf path on every login, whatever command the
            // client asks for. With PAM off and keyboard-interactive off, sshd checks the password
            // set by chpasswd itself.
            File.WriteAllText(config, string.Join("\n",
                "ListenAddress " + Address + ":22",
                "HostKey " + Path.Combine(_directory, "host_key"),
                "PidFile " + Path.Combine(_directory, "sshd.pid"),
                "AllowUsers " + User,
                "PasswordAuthentication yes",
                "KbdInteractiveAuthentication no",
                "UsePAM no",
                "ForceCommand /bin/sh " + shell + " " + conf) + "\n");

            // -D keeps sshd in the foreground, so this Process is sshd itself and Dispose can kill
            // it.
            _sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + config) { UseShellExecute = false });
            // Polls up to 100 times, 100 ms apart (about 10 s); if sshd never listens, the
            // constructor still returns.
            for (int i = 0; i < 100 && !Listening(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Kill is only called while sshd runs; WaitForExit then ensures it is gone before its
            // directory, including the pid file, is deleted.
            if (!_sshd.HasExited)
                _sshd.Kill();
            _sshd.WaitForExit();
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// A successful TCP connect to port 22 means sshd accepts connections; the socket is
        /// disposed in both cases.
        /// </summary>
        private static bool Listening()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect(Address, 22);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Waits for the program and returns its exit code; its output is not redirected.
        /// </summary>
        private static int Execute(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    public class SshTracerouteTests : IClassFixture<V6SshServer>
    {
        private static readonly SelectedModuleType V6WiFi = Type(ModuleType.CrashPlus, InteractionType.Active, WirelessType.V6WiFi);

        [Fact]
        public void V6DiagnosticWithTracerouteViaSsh()
        {
            // Settings are static and shared, which is why the assembly disables test
            // parallelization.
            Settings.Default.V6Login = V6SshServer.User;
            Settings.Default.V6Password = V6SshServer.Password;
            // The module listens on port 10001 of the same address as sshd on port 22, so the
            // whole tree can run against one host.
            using (Start(V6SshServer.Address, V6WiFi))
            {
                TestTreeEntry tree = TestSuiteFactory.Build(new BuildTestTreeConfig
                    {
                        ModuleType = V6WiFi, Address = V6SshServer.Address, IsWithTracerouteTest = true
                    });
                var context = new TestContext(V6WiFi);
                tree.Execute(context);

                // Step returns the first TracerouteMekmSshTest depth first; the assertion message
                // shows its ResultText if it did not succeed.
                var traceroute = Step<TracerouteMekmSshTest>(tree);
                Assert.True(TestTreeEntryStatus.Success == traceroute.TotalStatus, traceroute.ResultText);
                Assert.Equal("127.0.0.1", context.MekmIp);
                Assert.Contains("traceroute to 127.0.0.1", Log(traceroute));
            }
        }

        [Fact]
        public void WrongV6PasswordFailsWithTheSshMessage()
        {
            Settings.Default.V6Login = V6SshServer.User;
            Settings.Default.V6Password = "not-" + V6SshServer.Password;
            // The step is built on its own, outside a tree, and Run is given no cable connection.
            var traceroute = new TracerouteMekmSshTest(V6SshServer.Address);

            Run(traceroute, V6WiFi, null);

            Assert.Equal(TestTreeEntryStatus.Fail, traceroute.TotalStatus);
            // A wrong password must make ResultText carry the SSH client's refusal text.
            Assert.Contains("Permission denied", traceroute.ResultText);
        }
    }
}
