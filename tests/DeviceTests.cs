/*
 * Tests the plug-in through the same calls the example host makes, against a stub adb that logs
 * what it receives. Each test loads a settings file whose adbpath names its own folder, enables
 * the plug-in, sends commands, and then disables it. The assertions check the log: lines beginning
 * "adb" are calls made to adb, and lines beginning "device< " are what reached the device shell.
 * Enable and DeviceLinesAfterDisable poll that log, so a test reads it only after the step it
 * checks has been logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PH_FireTV;
using Xunit;

namespace PH_FireTV.Tests
{
    /// <summary>
    /// Runs phfiretv as the example host does, with stubs/cmd.exe on PATH and a copy of stubs/adb
    /// in a folder of each test's own, and reads back what reached adb and the device from its log.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Being static, this runs once, before any instance is built, so PATH already holds the
        /// stubs folder when the first plug-in starts.
        /// </summary>
        private static readonly string Stubs = FindStubs();
        private readonly string folder = Directory.CreateTempSubdirectory("firetv").FullName;
        private readonly phfiretv plugin = new phfiretv();

        private static string FindStubs()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the build output folder one level at a time until it finds a folder
            // holding stubs/adb.
            while (!File.Exists(Path.Combine(dir, "stubs", "adb")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string stubs = Path.Combine(dir, "stubs");
            // Prepends the stubs folder using ":" as the separator, the Unix PATH form.
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            return stubs;
        }

        public DeviceTests()
        {
            // Each test gets its own adb copy in its own folder, so each adb.log holds only that
            // test's traffic.
            File.Copy(Path.Combine(Stubs, "adb"), Path.Combine(folder, "adb"));
            string id = "FIRETV1";
            plugin.PHPI_Init(0, 1, ref id);
        }

        public void Dispose()
        {
            // Disables before deleting the folder that holds the adb copy the plug-in was pointed
            // at.
            plugin.PHPI_Disable();
            Directory.Delete(folder, true);
        }

        private void LoadSettings(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "[settings]\n" + text);
            // A result of 0 means the file was accepted.
            Assert.Equal(0, plugin.PHPI_InitData(ref path));
        }

        /// <summary>
        /// Enables the plug-in and, as a user would before pressing keys, waits until the device
        /// shell is open; returns what reached adb.
        /// </summary>
        private string[] Enable()
        {
            Assert.Equal(0, plugin.PHPI_Enable());
            return WaitFor("adb -s 127.0.0.1:5555 shell");
        }

        private string Command(string name, string text = "", int data = 0)
        {
            return plugin.PHPI_Command(0, data, 0, ref name, ref text);
        }

        /// <summary>
        /// Polls the log for up to 10 seconds until it holds the line, then returns all its lines.
        /// </summary>
        private string[] WaitFor(string line)
        {
            string log = Path.Combine(folder, "adb.log");
            var clock = Stopwatch.StartNew();
            string[] lines = new string[0];
            // On timeout the loop still returns what was read, so the caller's assertion fails
            // showing the real log contents.
            while (!lines.Contains(line) && clock.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
                // A log not yet created counts as empty.
                lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            }
            return lines;
        }

        private string[] DeviceLinesAfterDisable()
        {
            Assert.Equal(0, plugin.PHPI_Disable());
            // Waiting for "exit" makes sure the disconnect sent before it is logged too.
            return WaitFor("device< exit").Where(l => l.StartsWith("device< ")).ToArray();
        }

        [Fact]
        public void SettingsFileGivesFilteredAddressAndKeepsMissingKeys()
        {
            LoadSettings("first.ini", $"ip = 127.0.0.1;|&\nADBPATH={folder}\nKill=Yes\n");
            // The second file sets only kill. Its "2" leaves out the kill-server call that
            // kill=yes causes, while ip and adbpath still come from the first file.
            LoadSettings("second.ini", "kill=2\n");

            Assert.Equal(new[] { "adb start-server", "adb connect 127.0.0.1", "adb -s 127.0.0.1:5555 shell" }, Enable());
        }

        [Fact]
        public void NamedKeySendsItsKeyEvent()
        {
            LoadSettings("firetv.ini", $"ip=127.0.0.1\nadbpath={folder}\n");
            Enable();
            Assert.Equal(1, plugin.PHPI_Status());

            Assert.Equal("SUCCESS", Command("UP"));

            // Disable sends the disconnect and exit through the open shell after the key.
            Assert.Equal(new[] { "device< input keyevent 19", "device< adb disconnect 127.0.0.1", "device< exit" },
                DeviceLinesAfterDisable());
            Assert.Equal(0, plugin.PHPI_Status());
        }

        [Fact]
        public void KeyTextSendsLettersDigitsAndSpaceAndSkipsOthers()
        {
            LoadSettings("firetv.ini", $"ip=127.0.0.1\nadbpath={folder}\n");
            Enable();

            Assert.Equal("SUCCESS", Command("key", "Ab 1!"));

            // "A" gives 29, "b" gives 30 as uppercase B does, space gives 62, "1" gives 8, and "!"
            // gives nothing.
            Assert.Equal(new[] { "29", "30", "62", "8" }, DeviceLinesAfterDisable()
                .Where(l => l.StartsWith("device< input keyevent ")).Select(l => l.Split(' ').Last()));
        }

        [Fact]
        public void UnknownNameIsRefusedAndSendsNothing()
        {
            LoadSettings("firetv.ini", $"ip=127.0.0.1\nadbpath={folder}\n");
            Enable();

            Assert.Equal("*ERROR* - Invalid key", Command("jump"));
            Assert.Equal("SUCCESS", Command("home"));

            // Home's key event is the first device line, so the refused "jump" sent nothing.
            Assert.Equal("device< input keyevent 3", DeviceLinesAfterDisable()[0]);
        }

        [Fact]
        public void KillserverZeroKeepsTheServerThatKillYesWouldStop()
        {
            LoadSettings("firetv.ini", $"ip=127.0.0.1\nadbpath={folder}\nkill=yes\n");
            Assert.Equal("adb kill-server", Enable()[0]);

            // The value travels in the text argument, with data left at 0.
            Assert.Equal("SUCCESS", Command("killserver", "0", 0));

            Assert.Equal(new[] { "device< adb disconnect 127.0.0.1", "device< exit" }, DeviceLinesAfterDisable());
        }
    }
}
