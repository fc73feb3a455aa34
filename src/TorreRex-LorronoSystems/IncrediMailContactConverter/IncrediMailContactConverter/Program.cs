/*
 * Starts a Windows Forms run from the command line. Main takes the path of a CSV address book, and
 * CreateExportOptions turns it into an ExportOptions holding the parsed DataTable, a fixed store
 * name, the temp folder and new Product and Lisense objects. Application.Run then runs that
 * object. ReadAddressBook parses the whole file text in one character-by-character pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Lorrono;

namespace PribeVia
{
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // With no argument, the usage goes to standard error and the exit code is 1; arguments
            // after the first are ignored.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: IncrediMailContactConverter.exe ADDRESSBOOK.csv");
                return 1;
            }
            Application.Run(CreateExportOptions(args[0]));
            return 0;
        }

        public static ExportOptions CreateExportOptions(string addressBookPath)
        {
            ExportOptions exportOptions = new ExportOptions();
            exportOptions.IncrediMailContactTable = ReadAddressBook(addressBookPath);
            exportOptions.DestinationStoreName = "IncrediMail_Contacts";
            exportOptions.tempPath = Path.GetTempPath();
            exportOptions.Product = new Product();
            exportOptions.License = new Lisense();
            return exportOptions;
        }

        // The address book is a CSV file whose first line names the columns; a field in double quotes
        // may hold commas and line breaks, and "" inside it is a quote.
        static DataTable ReadAddressBook(string path)
        {
            List<List<string>> lines = new List<List<string>>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            string text = File.ReadAllText(path);
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes, a doubled quote yields one quote and its twin is skipped. Any
                // other quote only toggles quoted and is dropped, wherever it falls, so x"y"z
                // reads as xyz. For example, a,"b,""c""" followed by CRLF gives the fields a and
                // b,"c".
                if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append(c);
                    i++;
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (quoted || (c != ',' && c != '\r' && c != '\n'))
                    field.Append(c);
                else
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    if (c == ',')
                        continue;
                    // A CR LF pair counts as one record end, and a lone CR or LF also ends a
                    // record.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    lines.Add(fields);
                    fields = new List<string>();
                }
            }
            // Keeps a last record that has no line break after it; after a trailing break both are
            // empty, so nothing extra is added.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                lines.Add(fields);
            }

            DataTable table = new DataTable("Contacts");
            // The first record names the columns. An empty file leaves lines empty, so lines[0]
            // throws, and a repeated header name makes Columns.Add throw.
            foreach (string column in lines[0])
                table.Columns.Add(column);
            // A blank line parses as one empty field and is skipped. Fields beyond the header
            // count are cut off, and a shorter row leaves its remaining columns at their default
            // value.
            foreach (List<string> line in lines.GetRange(1, lines.Count - 1))
                if (line.Count > 1 || line[0] != "")
                    table.Rows.Add(line.GetRange(0, Math.Min(line.Count, table.Columns.Count)).ToArray());
            return table;
        }
    }
}
