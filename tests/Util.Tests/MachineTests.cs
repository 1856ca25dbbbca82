/*
 * Exercises MachineHelper and WebHelper against the real host. Hardware facts must be non-empty
 * and equal on two reads. Window hiding is tested inside a private Xvfb display, with xmessage as
 * the target and xwininfo as the observer. The console control handler is tested in a compiled
 * child program run under mono and sent SIGINT. The browser proxy setting is checked through the
 * environment variables it records.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Util.Common;
using Xunit;

namespace Util.Tests
{
    public class MachineTests
    {
        [Fact]
        public void MachineFactsAreStable()
        {
            string[] first = { MachineHelper.GetCpuInfo(0), MachineHelper.GetDiskId(0), MachineHelper.GetDiskVolumeSerialNumber(), MachineHelper.GetMoAddress(0), MachineHelper.GetRegisterGuid() };
            string[] second = { MachineHelper.GetCpuInfo(0), MachineHelper.GetDiskId(0), MachineHelper.GetDiskVolumeSerialNumber(), MachineHelper.GetMoAddress(0), MachineHelper.GetRegisterGuid() };
            Assert.All(first, fact => Assert.False(string.IsNullOrEmpty(fact)));
            Assert.Equal(first, second);
            // The CPU fact is sixteen uppercase hexadecimal digits.
            Assert.Matches("^[0-9A-F]{16}$", first[0]);
            // The address must belong to one of this machine's interfaces, in PhysicalAddress's
            // string form.
            Assert.Contains(first[3], NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()));
            // The registration GUID must already be in Guid's default lowercase hyphenated form.
            Assert.Equal(first[4], Guid.Parse(first[4]).ToString());
            // An index past the last CPU yields an empty string.
            Assert.Equal("", MachineHelper.GetCpuInfo(999));
        }

        [Fact]
        public void WindowIsHiddenAndShownAgain()
        {
            // Picks the first display number from 100 upward with no X lock file, so a running
            // server is not reused.
            string display = ":" + Enumerable.Range(100, 800).First(n => !File.Exists("/tmp/.X" + n + "-lock"));
            using (Process xvfb = LocalServer.Start("Xvfb", display + " -screen 0 640x480x24"))
            {
                // Set in this process so that both xwininfo and MachineHelper talk to the new
                // display.
                Environment.SetEnvironmentVariable("DISPLAY", display);
                Process window = null;
                try
                {
                    Func<string, string> windowInfo = name => Process.Start(new ProcessStartInfo("xwininfo", name) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }).StandardOutput.ReadToEnd();
                    // xwininfo on the root window prints nothing until Xvfb accepts clients; this
                    // waits up to about ten seconds.
                    for (int i = 0; i < 100 && windowInfo("-root") == ""; i++)
                        Thread.Sleep(100);
                    window = LocalServer.Start("xmessage", "-title UtilWindowTest hello");
                    Func<string> mapState = () => windowInfo("-name UtilWindowTest");
                    // Waits for xmessage to map its window before hiding it.
                    for (int i = 0; i < 50 && !mapState().Contains("IsViewable"); i++)
                        Thread.Sleep(100);
                    MachineHelper.SetWindowVisibility(false, "UtilWindowTest");
                    Assert.Contains("Map State: IsUnMapped", mapState());
                    MachineHelper.SetWindowVisibility(true, "UtilWindowTest");
                    Assert.Contains("Map State: IsViewable", mapState());
                    // An unknown window name must return without throwing.
                    MachineHelper.SetWindowVisibility(false, "NoSuchWindow");
                }
                finally
                {
                    // Runs even when an assertion fails, so no X server or window outlives the
                    // test.
                    if (window != null && !window.HasExited) window.Kill();
                    xvfb.Kill();
                }
            }
        }

        [Fact]
        public void ConsoleControlHandlerRunsOnSigint()
        {
            // The handler sits in a static field so the delegate stays reachable while registered;
            // it prints the control type and exits with code 3, which the parent checks.
            string exe = LocalServer.Compile(@"
using System;
class CtrlProgram
{
    static Util.Common.MachineHelper.ControlCtrlDelegate handler = type => { Console.WriteLine(""handled "" + type); Environment.Exit(3); return true; };
    static void Main()
    {
        Console.WriteLine(""registered "" + Util.Common.MachineHelper.SetConsoleCtrlHandler(handler, true));
        System.Threading.Thread.Sleep(20000);
    }
}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CtrlProgram.exe"), typeof(MachineHelper).Assembly.Location);
            // The compiled exe is run through mono, and only its standard output is read.
            Process child = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("registered True", child.StandardOutput.ReadLine());
            // SIGINT reaches the child, and the handler must report control type 0.
            Process.Start("kill", "-INT " + child.Id).WaitForExit();
            Assert.Equal("handled 0", child.StandardOutput.ReadLine());
            Assert.True(child.WaitForExit(10000));
            Assert.Equal(3, child.ExitCode);
        }

        [Fact]
        public void BrowserProxyIsRecorded()
        {
            Assert.True(WebHelper.SetWebBrowserProxy("127.0.0.1:3128"));
            Assert.Equal("127.0.0.1:3128", Environment.GetEnvironmentVariable("WININET_PROXY"));
            // Setting a proxy also records <local> as the bypass list.
            Assert.Equal("<local>", Environment.GetEnvironmentVariable("WININET_PROXY_BYPASS"));
            Assert.True(WebHelper.SetWebBrowserProxy(""));
            // An empty proxy string records the value direct.
            Assert.Equal("direct", Environment.GetEnvironmentVariable("WININET_PROXY"));
        }
    }
}
