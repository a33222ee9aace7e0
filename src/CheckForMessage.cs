using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace HiddenMessageCheck
{
    /// <summary>
    /// Static helper: every method writes its progress to the log writer passed in by the caller
    /// and does not close it.
    /// </summary>
    class CheckForMessage
    {
        private static readonly string LogFile = Path.GetTempPath() + @"\CPUU\Logs\LogFile.txt";
        
        // Wrapper method to handle deciding whether Outlook is running, and whether there is a pending hidden message.
        public static bool FoundMessage(StreamWriter sw)           
        {
            sw.WriteLine("Starting check for hidden message at " + DateTime.Now.ToString());
            bool isRunning = IsOutlookRunning(sw);           
            // The same running check picks between attaching to the user's Outlook and starting a
            // new instance.
            Microsoft.Office.Interop.Outlook.Application app = GetOutlookApp(isRunning, sw);
            bool foundMessage = MessageReceived(app, sw);
            // Quit only when this tool started Outlook, so an instance the user already had open
            // stays running after the check.
            if (!isRunning)
                app.Quit();
            return foundMessage;
        }

        // Checks all processes running on machine for the Outlook executable.
        private static bool IsOutlookRunning(StreamWriter sw)
        {
            // The process name is given without the ".exe" extension. Each running instance is
            // logged by name.
            if (Process.GetProcessesByName("OUTLOOK").Length > 0)
            {
                foreach (Process p in Process.GetProcessesByName("OUTLOOK"))
                {
                    sw.WriteLine(p.ProcessName);
                }               
                return true;
            }
            else
                return false;
        }
        
        // Wrapper method, decides whether Outlook is running or not, and then gets the object either by marshalling, or by launching a
        // new Outook instance, respectively.
        private static Microsoft.Office.Interop.Outlook.Application GetOutlookApp(bool running, StreamWriter sw)      
        {
            Microsoft.Office.Interop.Outlook.Application app = null;
            if (running)
                app = GetApplication(sw);
            else
                app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            return app;
        }

        // Attempts to marshal a running instance of outlook.  If it fails to marshal, the failure is logged and null is returned; if Outlook
        // is not running, it will launch a new instance of the Outlook.ApplicationClass class.
        private static Microsoft.Office.Interop.Outlook.Application GetApplication(StreamWriter sw)            
        {
            Microsoft.Office.Interop.Outlook.Application app = null;

            // Outlook is checked again because it may have exited since the first check. In that
            // case a new instance is started instead of attaching.
            if (Process.GetProcessesByName("OUTLOOK").Length > 0)
            {
                try
                {
                    sw.WriteLine("Attempting to marshal Outlook...");
                    // With "as", an object that is not an Outlook Application gives null rather
                    // than an exception. A failed attach is only logged, and null is returned.
                    app = Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;                                      
                }
                catch (System.Exception ex)
                {
                    sw.WriteLine("Exception when attempting to Marshal Outlook: " + ex.Message);
                }                              
            }
            else
                app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
            return app;
        }

        // Gets the hidden items table for the Default Inbox Folder.  Iterates each row checking the subject for the "hidden" message we are after, if it's found return true.
        private static bool MessageReceived(Microsoft.Office.Interop.Outlook.Application app, StreamWriter sw)
        {
            Microsoft.Office.Interop.Outlook.NameSpace ns = app.Session;
            // An empty filter puts no restriction on the table, so every row is returned.
            // olHiddenItems limits the table to the folder's hidden (associated) items. Ordinary
            // inbox messages are never scanned.
            Microsoft.Office.Interop.Outlook.Table defInboxTable = ns.GetDefaultFolder(OlDefaultFolders.olFolderInbox).GetTable("", OlTableContents.olHiddenItems);            
            while (defInboxTable.EndOfTable == false)
            {
               
                Microsoft.Office.Interop.Outlook.Row rowValue = defInboxTable.GetNextRow();
                String name = rowValue["Subject"] as String;
                // This is an exact, case-sensitive match on the whole subject. A row without a
                // string Subject gives null and never matches.
                if (name == "{0E85BD11-6D96-48dd-B20A-DF8108F272D7}")
                {
                    sw.WriteLine("Hidden message found");
                    return true;
                }
            }
            sw.WriteLine("Hidden message not found");
            return false;
        }
    }
}
