// Stand-in for Outlook and its interop assembly, Microsoft.Office.Interop.Outlook, which neither
// this machine nor any registry here has. It holds only what CheckForMessage.cs calls. Its store
// is the inbox's hidden items: the lines of the text file named by the environment variable
// OUTLOOK_HIDDEN_ITEMS, one item a line, the line being that item's Subject, in file order. With
// no such file, the inbox has no hidden items.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderInbox
    }

    public enum OlTableContents
    {
        olHiddenItems
    }

    /// <summary>
    /// The Outlook application, as the code casts to it.
    /// </summary>
    public interface Application
    {
        NameSpace Session { get; }

        void Quit();
    }

    /// <summary>
    /// The Outlook instance that the code starts with new when Outlook isn't running.
    /// </summary>
    public class ApplicationClass : Application
    {
        public NameSpace Session { get; } = new NameSpace();

        // There is no process to end.
        public void Quit()
        {
        }
    }

    public class NameSpace
    {
        // The stand-in holds the inbox alone.
        public Folder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return new Folder();
        }
    }

    public class Folder
    {
        /// <summary>
        /// Reads the hidden items from the file named by OUTLOOK_HIDDEN_ITEMS. The filter is not
        /// applied: the empty filter that the code passes restricts nothing. The stand-in holds no
        /// ordinary items, so any other table contents give an empty table.
        /// </summary>
        public Table GetTable(object filter, object tableContents)
        {
            string store = Environment.GetEnvironmentVariable("OUTLOOK_HIDDEN_ITEMS");
            List<Row> rows = new List<Row>();
            if ((OlTableContents)tableContents == OlTableContents.olHiddenItems && File.Exists(store))
            {
                foreach (string subject in File.ReadAllLines(store))
                {
                    rows.Add(new Row(subject));
                }
            }
            return new Table(rows);
        }
    }

    public class Table
    {
        private readonly List<Row> rows;
        private int next;

        public Table(List<Row> rows)
        {
            this.rows = rows;
        }

        public bool EndOfTable
        {
            get { return next >= rows.Count; }
        }

        public Row GetNextRow()
        {
            return rows[next++];
        }
    }

    public class Row
    {
        private readonly string subject;

        public Row(string subject)
        {
            this.subject = subject;
        }

        // The stand-in's items have a Subject column alone; any other column is null.
        public object this[object column]
        {
            get { return "Subject".Equals(column) ? subject : null; }
        }
    }
}
