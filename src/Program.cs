using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace HiddenMessageCheck
{
    public class Program
    {
        /// <summary>
        /// Every script and file sits in the CPUU subfolder of the user temp folder. GetTempPath
        /// already ends in a separator, so the paths hold a doubled backslash, which Windows path
        /// handling accepts.
        /// </summary>
        static readonly string CheckIfComplete = Path.GetTempPath() + @"\CPUU\CheckIfComplete.bat";
        static readonly string CheckOutlook2016 = Path.GetTempPath() + @"\CPUU\CheckOutlook2016.bat";
        static readonly string CheckOutlook2013 = Path.GetTempPath() + @"\CPUU\CheckOutlook2013.bat";
        static readonly string CheckOutlook2013Version = Path.GetTempPath() + @"\CPUU\CheckOutlook2013Version.bat";
        static readonly string CheckOutlook2010 = Path.GetTempPath() + @"\CPUU\CheckOutlook2010.bat";
        static readonly string CheckOutlook2010SP2 = Path.GetTempPath() + @"\CPUU\CheckOutlook2010SP2.bat";
        /// <summary>
        /// Compared as a prefix of the script output, not parsed as a version.
        /// </summary>
        static readonly string CheckOutlook2010SP2DisplayValue = @"14.0.7015.1000";
        static readonly string StartCpuu = Path.GetTempPath() + @"\CPUU\StartCpuu.bat";
        static readonly string CpuuIni = Path.GetTempPath() + @"\CPUU\CPUU.ini";
        static readonly string CpuuScript = Path.GetTempPath() + @"\CPUU\cpuu_updatev2.cmd";
        static readonly string LogFile = Path.GetTempPath() + @"\CPUU\Logs\LogFile.txt";
        static readonly string ToolTitle = "Outlook Migration Tool V 1.1";

        static void Main(string[] args)
        {
            MethodHandler();
        }

        // Contains the logic for determining if a migration is pending, checks the Outlook version, and if everything looks good, starts the migration.
        static void MethodHandler()
        {
            // The log is opened in append mode, so runs build up in one file. This open is outside
            // the try, so a missing Logs folder throws without being logged.
            using (StreamWriter sw = new StreamWriter(LogFile, true))
            {
                try
                {
                    sw.WriteLine("Process started at " + DateTime.Now.ToString());
                    // The gates run in order and each must pass before the next starts. Returning
                    // early skips the script and leaves CPUU.ini in place.
                    bool readyToMigrate = ReadyToMigrate(sw);
                    sw.WriteLine("Registry indicates migration has not been completed: " + readyToMigrate.ToString());
                    if (!readyToMigrate) return;
                    bool foundMessage = CheckForMessage.FoundMessage(sw);
                    if (!foundMessage) return;
                    bool outlookTestPassed = CheckOutlookVersions(sw);
                    if (!outlookTestPassed) return;
                    // The notice closes by itself after 120000 ms (2 minutes). The tool then goes
                    // on whether or not the user pressed anything.
                    AutoClosingMessageBox.Show("Your mailbox is about to be migrated to LORLERA Office 365. Please save all your work. Outlook Migration Tool will configure your new Outlook. DO NOT LAUNCH ANY APPLICATIONS UNTIL OUTLOOK PROFILE UPDATE IS COMPLETE!", ToolTitle, 120000);
                    sw.WriteLine("User confirmed at " + DateTime.Now.ToString());
                    bool migrationStarted = StartCpuuScript(sw);
                    // The success notice is shown only when StartCpuuScript succeeded. The result
                    // is written to the log either way, and a failure leaves CPUU.ini in place.
                    if (migrationStarted)
                        AutoClosingMessageBox.Show("Your mailbox has been successfully migrated.", ToolTitle, 120000);
                    sw.WriteLine("Migration status {0} at {1}", migrationStarted.ToString(), DateTime.Now.ToString());
                    if (!migrationStarted) return;
                    // CPUU.ini is removed only when the run gets this far. An exception in any
                    // earlier step leaves it on disk.
                    File.Delete(CpuuIni);
                }
                catch (Exception ex)
                {
                    sw.WriteLine("Exception thrown during operation: " + ex.ToString());
                }
            }
        }

        private static bool CheckOutlookVersions(StreamWriter sw)
        {
            // The order matters: 2016 first, then 2013, then 2010, and the first script that
            // prints True decides. If none matches, the version is treated as unsupported.
            if (CheckRegistryWithBat(CheckOutlook2016, "CheckOutlook2016.bat", sw, bool.TrueString))
            {
                System.Windows.Forms.MessageBox.Show("We have detected that your Outlook is not supported by Outlook Migration Tool. Please follow the instructions in the Manual Email Migration Guide linked in the communication you received.", ToolTitle);
                return false;
            }
            else if (CheckRegistryWithBat(CheckOutlook2013, "CheckOutlook2013.bat", sw, bool.TrueString))
            {
                // A prefix match on "15.0.4833" blocks that build. Any other 2013 version output
                // passes.
                if (CheckRegistryWithBat(CheckOutlook2013Version, "CheckOutlook2013Version.bat", sw, "15.0.4833"))
                {
                    System.Windows.Forms.MessageBox.Show("We have detected that you need to update your current version of Office for your email migration to complete. Please follow the steps in the Microsoft Office Update section of the Self-Service Email Migration Tool user guide.", ToolTitle);
                    return false;
                }
                else return true;
            }
            else if (CheckRegistryWithBat(CheckOutlook2010, "CheckOutlook2010.bat", sw, bool.TrueString))
            {
                // 2010 passes only when the output starts with the SP2 display value. Any other
                // output, or empty output, is rejected.
                if (CheckRegistryWithBat(CheckOutlook2010SP2, "CheckOutlook2010SP2.bat", sw, CheckOutlook2010SP2DisplayValue))
                {
                    return true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("We have detected that your Outlook is not supported by Outlook Migration Tool. Please follow the instructions in the Manual Email Migration Guide linked in the communication you received.", ToolTitle);
                    return false;
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("We have detected that your Outlook is not supported by Outlook Migration Tool. Please follow the instructions in the Manual Email Migration Guide linked in the communication you received.", ToolTitle);
                return false;
            }
        }


        /// <summary>
        /// True means the migration is still pending: stdout must start with "False". Empty output,
        /// any other text, or an error all give false, and stderr is logged.
        /// </summary>
        private static bool ReadyToMigrate(StreamWriter sw)
        {
            string output = string.Empty;
            string error = string.Empty;
            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = CheckIfComplete,
                    Arguments = "CheckIfComplete.bat",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            proc.Start();
            // Waits with no timeout until the script exits.
            proc.WaitForExit();
            output = proc.StandardOutput.ReadToEnd();
            error = proc.StandardError.ReadToEnd();
            if (output != string.Empty)
            {
                if (output.StartsWith("False"))
                {
                    return true;
                }
            }
            if (error != string.Empty)
            {
                sw.WriteLine("Error checking registry key: " + error);
            }
            return false;
        }

        /// <summary>
        /// fileName is the script that runs, and arguments its command line. True needs
        /// stdout to start with ValueCheck, and stderr is logged only when there is no match.
        /// </summary>
        private static bool CheckRegistryWithBat(string fileName, string arguments, StreamWriter sw, string ValueCheck)
        {
            string output = string.Empty, error = string.Empty;

            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            proc.Start();
            proc.WaitForExit();
            output = proc.StandardOutput.ReadToEnd();
            error = proc.StandardError.ReadToEnd();

            if (output != string.Empty)
            {
                if (output.StartsWith(ValueCheck))
                {
                    return true;
                }
            }
            if (error != string.Empty)
            {
                sw.WriteLine("Error checking registry key: " + error);
                return false;
            }

            return false;
        }

        private static bool StartMigration(StreamWriter sw)
        {
            string output = string.Empty;
            string error = string.Empty;
            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = StartCpuu,
                    Arguments = "StartCpuu.bat",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            proc.Start();
            // stderr is read on another thread while stdout is read here, so the script never
            // blocks on a full pipe.
            System.Threading.Tasks.Task<string> errorRead = proc.StandardError.ReadToEndAsync();
            output = proc.StandardOutput.ReadToEnd();
            error = errorRead.Result;
            proc.WaitForExit();
            if (error != string.Empty)
            {
                sw.WriteLine("Error during migration: " + error);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Runs StartCpuu.bat with the update script name as its argument. Success means only that
        /// nothing was written to stderr; the exit code and stdout are not examined.
        /// </summary>
        private static bool StartCpuuScript(StreamWriter sw)
        {
            string output = string.Empty;
            string error = string.Empty;
            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = StartCpuu,
                    Arguments = "cpuu_updatev2.cmd",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            proc.Start();
            // stderr is read on another thread while stdout is read here, so the script never
            // blocks on a full pipe.
            System.Threading.Tasks.Task<string> errorRead = proc.StandardError.ReadToEndAsync();
            output = proc.StandardOutput.ReadToEnd();
            error = errorRead.Result;
            proc.WaitForExit();
            if (error != string.Empty)
            {
                sw.WriteLine("Error during migration: " + error);
                return false;
            }
            else
                return true;
        }
    }
}
