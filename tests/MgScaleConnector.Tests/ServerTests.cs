/*
 * Checks behaviour at the protocol and process level. Malformed and unknown commands get error
 * answers, and a new connection is served after the previous one closes. Opening an unknown device
 * name fails. A program that cannot bind its port retries without spinning, and closing the window
 * asks for confirmation once per attempt. Process load is read from Linux's /proc, and windows are
 * driven by a Python helper script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace MgScaleConnector.Tests
{
    public class ServerTests
    {
        [Fact]
        public void AnswersMalformedAndUnknownCommandsAndServesTheNextClient()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#Commande incorrecte : #bad 4#\r\n", connector.Send("#bad"));
                Assert.Equal("#ERREUR - Commande non reconnue#\r\n", connector.Send("#foo.bar#"));
                // Connect closes the first client, so the program must go back to accepting before
                // answering.
                connector.Connect();
                Assert.Equal("#False#\r\n", connector.Send("#scale.isopen#"));
            }
        }

        [Fact]
        public void OpeningANameThatNoDeviceHasFails()
        {
            using (var connector = new Connector())
            {
                Assert.Equal("#ERROR - Device introuvable#\r\n", connector.Send("#printer1.open#NOBODY#"));
                Assert.Equal("#False#\r\n", connector.Send("#printer1.isopen#"));
            }
        }

        [Fact]
        public void WaitsBetweenStartsWhileThePortIsTakenThenServesOnceItIsFree()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            using (var connector = new Connector(taken: taken))
            {
                Thread.Sleep(5000);
                var used = ProcessorTicks(connector.Process);
                Thread.Sleep(3000);
                // Over 3 s, with the port still taken, the program may use under 100 ticks (1 s)
                // of processor time, so it must wait between attempts rather than loop.
                Assert.True(ProcessorTicks(connector.Process) - used < 100);
                taken.Stop();
                // Freeing the port lets the program bind it, and Connect retries until it does.
                connector.Connect();
                Assert.Equal("#False#\r\n", connector.Send("#scale.isopen#"));
            }
        }

        [Fact]
        public void ClosingTheWindowDuringAConnectionAsksOnceThenExits()
        {
            using (var connector = new Connector(" show"))
            {
                Assert.Equal("#False#\r\n", connector.Send("#scale.isopen#"));
                Window("close MgScaleConnector");
                Window("click Quitter No");
                // Answering No keeps the program running and the dialog gone, and the open
                // connection still answers.
                Thread.Sleep(1500);
                Assert.Equal("0", Window("count Quitter"));
                Assert.Equal("#False#\r\n", connector.Send("#scale.isopen#"));
                Window("close MgScaleConnector");
                Window("click Quitter Yes");
                Assert.True(connector.Process.WaitForExit(10000));
                // Answering Yes must end the process within 10 s with exit code 0.
                Assert.Equal(0, connector.Process.ExitCode);
            }
        }

        // utime and stime, the 14th and 15th fields of /proc/<pid>/stat, in ticks of 1/100 s
        private static long ProcessorTicks(Process process)
        {
            // Splitting at ')' skips the command name, which may hold spaces. The leading space
            // makes fields[0] empty, so index k is field k + 2.
            var fields = File.ReadAllText("/proc/" + process.Id + "/stat").Split(')')[1].Split(' ');
            return long.Parse(fields[12]) + long.Parse(fields[13]);
        }

        private static string Window(string arguments)
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../window.py");
            // The helper must exit with 0; its trimmed output is returned, such as a window count.
            var start = new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
