/*
 * Runs FAHostService.exe as a daemon under mono-service and checks its start, SOAP answer, stop
 * and saved address. Each test copies the service's build output into its own temporary directory.
 * Start launches the service with a lock file and a port argument, waits until the port accepts
 * connections and the process catches SIGTERM, and then hands back a stop action. That action
 * sends SIGTERM and waits until both the port and the lock file are gone. The tests read the
 * config and log files that the service writes into that same directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace flashaccel.Tests
{
    /// <summary>
    /// FAHostService.exe under mono-service, from a copy of its build output, on a free port of this
    /// machine.
    /// </summary>
    public class ServiceHostTests : IDisposable
    {
        /// <summary>
        /// Single throws if the test assembly lacks the ServiceDir metadata entry or has it twice.
        /// </summary>
        private static readonly string ServiceDir = typeof(ServiceHostTests).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ServiceDir").Value;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own copy of the config
        /// and log.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("fahost").FullName;

        public ServiceHostTests()
        {
            // Only top-level files are copied; subdirectories of the build output are left out.
            foreach (string file in Directory.GetFiles(ServiceDir))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Config
        {
            get { return File.ReadAllText(Path.Combine(dir, "FAHostService.exe.config")); }
        }

        private string Log
        {
            get { return File.ReadAllText(Path.Combine(dir, "FAService.txt")); }
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the OS pick an unused port. The port number is read back and
            // then released for the service to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    // If nothing is listening, the connection is refused and a SocketException
                    // leads to false.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is polled every 200 ms, and the assertion fails the test after 30
            // seconds.
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(200);
            }
        }

        private static void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true };
            start.Environment["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so the child process cannot
                // block on a full pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        private static bool CatchesSigterm(string pid)
        {
            // SigCgt is a hex mask of caught signals in which bit n−1 stands for signal n. For
            // example, 0000000000004000 has bit 14 set, which is signal 15, SIGTERM.
            string sigCgt = File.ReadAllLines("/proc/" + pid + "/status").Single(l => l.StartsWith("SigCgt:"));
            return (Convert.ToUInt64(sigCgt.Substring("SigCgt:".Length).Trim(), 16) & (1UL << 14)) != 0;
        }

        /// <summary>
        /// Starts the service and returns a stop action that signals it as the service manager would.
        /// </summary>
        private Action Start(int listensOn, int portArgument)
        {
            string lockFile = Path.Combine(dir, "service.lock");
            // Run waits only for the mono-service launcher to exit, so the service's readiness is
            // polled on the port afterwards.
            Run("mono-service", "-l:" + lockFile + " -d:" + dir + " FAHostService.exe port:" + portArgument);
            WaitFor(() => Listening(listensOn));
            // The lock file holds the pid of the daemonized service.
            string pid = File.ReadAllText(lockFile).Trim();
            // mono-service opens the port before it catches SIGTERM; a kill in between would skip OnStop.
            WaitFor(() => CatchesSigterm(pid));
            return () =>
            {
                // kill without an option sends SIGTERM. The stop is complete once the port closes
                // and the service removes its lock file.
                Run("kill", pid);
                WaitFor(() => !Listening(listensOn) && !File.Exists(lockFile));
            };
        }

        [Fact]
        public void TheServiceStartsOnItsPortAnswersSoapAndStops()
        {
            int port = FreePort();
            Action stop = Start(port, port);
            try
            {
                // The service writes its address into its config, using the machine's host name
                // and the port it was given.
                Assert.Contains("http://" + Dns.GetHostName() + ":" + port + "/FlashAccel/HgService/", Config);
                Assert.Contains("INFO: Starting Windows Service for Flash Accel", Log);

                string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                    + "<HgGetCacheOptions xmlns=\"http://www.GaldaLor.com/HgService/v_1.0\"/></s:Body></s:Envelope>";
                using (HttpClient client = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://localhost:" + port + "/FlashAccel/HgService/")
                    {
                        Content = new StringContent(envelope, Encoding.UTF8, "text/xml")
                    };
                    request.Headers.Add("SOAPAction", "\"http://www.GaldaLor.com/HgService/HgGetCacheOptions/v_1.0\"");
                    string answer = new StreamReader(client.Send(request).Content.ReadAsStream()).ReadToEnd();

                    // Mono gives HgCheckAuthorization no caller identity, so HgService answers with its fault.
                    Assert.Contains("<s:Fault>", answer);
                    Assert.Contains("<HgFaultException", answer);
                    Assert.Contains("xmlns=\"http://www.GaldaLor.com/HgService/HgFaultException/v_1.0\"", answer);
                }
            }
            finally
            {
                // Stopping in finally ends the daemon even when an assertion fails. The stop
                // message is checked only after this, because it is logged during shutdown.
                stop();
            }
            Assert.Contains("INFO: Stopping Windows Service for Flash Accel", Log);
        }

        [Fact]
        public void ASavedAddressKeepsItsPortOnTheNextStart()
        {
            int first = FreePort();
            // The first start-and-stop saves an address with the first port in the config.
            Start(first, first)();
            int second = FreePort();

            // The second start receives a new port argument but is awaited on the first port,
            // which is the port of the saved address.
            Action stop = Start(first, second);
            try
            {
                // The new port argument is not used when an address is already saved.
                Assert.False(Listening(second));
                Assert.Contains(":" + first + "/FlashAccel/HgService/", Config);
            }
            finally
            {
                stop();
            }
        }
    }
}
