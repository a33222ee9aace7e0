using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

namespace HiddenMessageCheck
{
    /// <summary>
    /// Runs the program as it joins itself, against the CPUU stand-ins deployed afresh into the temp
    /// folder's CPUU folder. The tests share that folder, the environment and the Windows Forms
    /// thread, so they all stay in this one class.
    /// </summary>
    public class ProgramTests
    {
        const string HiddenMessage = "{0E85BD11-6D96-48dd-B20A-DF8108F272D7}";
        const string Notice = "is about to be migrated";
        const string Success = "has been successfully migrated";
        const string NotSupported = "your Outlook is not supported";
        const string UpdateOffice = "update your current version of Office";
        static readonly string Cpuu = Path.Combine(Path.GetTempPath(), "CPUU");

        /// <summary>
        /// Copies stubs/CPUU into the CPUU folder with an empty Logs folder, and sets the installed
        /// Outlook's version and the inbox's hidden items (none given: no file at all).
        /// </summary>
        static void Deploy(string version, params string[] hiddenItems)
        {
            // The folder is rebuilt each time so that a MigrationComplete marker or a rewritten
            // script from an earlier run cannot leak into the next.
            if (Directory.Exists(Cpuu))
                Directory.Delete(Cpuu, true);
            Directory.CreateDirectory(Path.Combine(Cpuu, "Logs"));
            foreach (string script in Directory.GetFiles(StubsFolder()))
            {
                File.Copy(script, Path.Combine(Cpuu, Path.GetFileName(script)));
            }
            string store = Path.Combine(Cpuu, "HiddenItems.txt");
            // With no items, the variable still names the store path, so the program meets a
            // missing file rather than an empty one.
            if (hiddenItems.Length > 0)
                File.WriteAllLines(store, hiddenItems);
            Environment.SetEnvironmentVariable("OUTLOOK_HIDDEN_ITEMS", store);
            Environment.SetEnvironmentVariable("OUTLOOK_VERSION", version);
        }

        static string StubsFolder([CallerFilePath] string testFile = "")
        {
            // CallerFilePath is fixed at compile time, so the stubs are found beside this source
            // file rather than the build output.
            return Path.Combine(Path.GetDirectoryName(testFile), "..", "stubs", "CPUU");
        }

        /// <summary>
        /// Calls Program.Main and returns the text of each box it showed, in order. A timer on this
        /// thread ticks inside the boxes' modal loops and closes every open form.
        /// </summary>
        static List<string> Run()
        {
            List<string> boxes = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which a modal box keeps
            // pumping. It can therefore answer boxes while Main is still blocked inside Show.
            using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                answer.Tick += (sender, e) =>
                {
                    // The list is copied first because closing a form removes it from OpenForms
                    // while the loop runs.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Under Mono a MessageBox is a Form that keeps its text in msgbox_text.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Outside Mono, the box must hold exactly one Label, or Single throws
                        // inside the tick.
                        boxes.Add(text != null ? (string)text.GetValue(form) : form.Controls.OfType<Label>().Single().Text);
                        form.Close();
                    }
                };
                answer.Start();
                // Main is non-public, so it is reached by reflection. Anything it throws arrives
                // wrapped in a TargetInvocationException.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            return boxes;
        }

        static string Log()
        {
            return File.ReadAllText(Path.Combine(Cpuu, "Logs", "LogFile.txt"));
        }

        static bool CpuuIniKept()
        {
            return File.Exists(Path.Combine(Cpuu, "CPUU.ini"));
        }

        static void AssertBoxes(List<string> boxes, params string[] expected)
        {
            // The count is checked first, so an extra or missing box fails even when every
            // expected text is present.
            Assert.Equal(expected.Length, boxes.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Contains(expected[i], boxes[i]);
            }
        }

        [Fact]
        public void PendingMigrationWithTheMessageIsStarted()
        {
            Deploy("15.0.5000.1000", "Other item", HiddenMessage, "Another item");
            List<string> boxes = Run();
            AssertBoxes(boxes, Notice, Success);
            Assert.Contains("Hidden message found", Log());
            Assert.Contains("Migration status True", Log());
            Assert.False(CpuuIniKept());
            Assert.True(File.Exists(Path.Combine(Cpuu, "MigrationComplete")));
        }

        [Fact]
        public void CompletedMigrationStopsBeforeOutlook()
        {
            Deploy("15.0.5000.1000", HiddenMessage);
            // The marker alone makes the completion check answer False, so no box may appear.
            File.WriteAllText(Path.Combine(Cpuu, "MigrationComplete"), "");
            AssertBoxes(Run());
            Assert.Contains("Registry indicates migration has not been completed: False", Log());
            Assert.DoesNotContain("Starting check for hidden message", Log());
            Assert.True(CpuuIniKept());
        }

        [Fact]
        public void MissingMessageStops()
        {
            // The subject must match exactly, case included.
            Deploy("15.0.5000.1000", "Other item", HiddenMessage.ToLowerInvariant());
            AssertBoxes(Run());
            Assert.Contains("Hidden message not found", Log());
            Assert.True(CpuuIniKept());

            Deploy("15.0.5000.1000");
            AssertBoxes(Run());
            Assert.Contains("Hidden message not found", Log());
            Assert.True(CpuuIniKept());
        }

        [Fact]
        public void OutlookVersionRules()
        {
            // Each refused version sits next to an accepted one: 14.0.6023 below 14.0.7015,
            // 15.0.4833 below 15.0.5000, and any 16.0 or empty version.
            Deploy("14.0.7015.1000", HiddenMessage);
            AssertBoxes(Run(), Notice, Success);
            Assert.False(CpuuIniKept());

            string[][] refused =
            {
                new[] { "16.0.4266.1001", NotSupported },
                new[] { "15.0.4833.1000", UpdateOffice },
                new[] { "14.0.6023.1000", NotSupported },
                new[] { "", NotSupported }
            };
            foreach (string[] refusal in refused)
            {
                Deploy(refusal[0], HiddenMessage);
                AssertBoxes(Run(), refusal[1]);
                // Refusal must come before the user is asked to confirm.
                Assert.DoesNotContain("User confirmed", Log());
                Assert.True(CpuuIniKept());
            }
        }

        [Fact]
        public void FailedUpdateIsLoggedAndKeepsCpuuIni()
        {
            // The script fails after more output than a pipe holds, on both streams.
            Deploy("15.0.5000.1000", HiddenMessage);
            File.WriteAllText(Path.Combine(Cpuu, "cpuu_updatev2.cmd"), "#!/bin/sh\nseq 100000 >&2\nseq 100000\n");
            AssertBoxes(Run(), Notice);
            Assert.Contains("Error during migration: 1\n2\n", Log());
            Assert.Contains("Migration status False", Log());
            Assert.True(CpuuIniKept());
        }

        [Fact]
        public void ScriptErrorsStopTheRun()
        {
            Deploy("15.0.5000.1000", HiddenMessage);
            // The script exits normally, so its stderr text alone is what stops the run.
            File.WriteAllText(Path.Combine(Cpuu, "CheckIfComplete.bat"), "#!/bin/sh\necho registry unreadable >&2\n");
            AssertBoxes(Run());
            Assert.Contains("Error checking registry key: registry unreadable", Log());
            Assert.Contains("has not been completed: False", Log());
            Assert.True(CpuuIniKept());

            Deploy("15.0.5000.1000", HiddenMessage);
            // The exception from the missing script is caught and logged rather than escaping
            // Main.
            File.Delete(Path.Combine(Cpuu, "CheckOutlook2016.bat"));
            AssertBoxes(Run());
            Assert.Contains("Exception thrown during operation", Log());
            Assert.True(CpuuIniKept());
        }

        [Fact]
        public void AutoClosingMessageBoxClosesByItself()
        {
            Stopwatch watch = Stopwatch.StartNew();
            AutoClosingMessageBox.Show("Nobody answers this notice.", "Test", 500);
            // No timer runs here, so only the box's own 500 ms timeout can close it. The slack
            // below allows for timer granularity, and the upper bound only catches a hang.
            Assert.InRange(watch.ElapsedMilliseconds, 450, 60000);
        }
    }
}
