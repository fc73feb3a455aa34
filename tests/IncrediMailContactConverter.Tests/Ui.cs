/*
 * Ui is the harness the tests share: it gives each test a fresh temp folder with a CSV address
 * book and builds the form from it through Program. A background thread closes each message box or
 * folder dialog as it appears, keeping the box texts in Messages. Tests reach the form's private
 * controls and fields by reflection through Get, Set and Click, and wait on its workers with
 * WaitFor, which pumps messages. The assembly attribute stops tests from running in parallel, so
 * only one form and one mailbox server exist at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PribeVia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IncrediMailContactConverter.Tests
{
    // Opens the form as Program does, on an address book of twelve contacts, and passes its modal windows:
    // a message box is closed as it opens and its text kept; the folder browser chooses the user's home folder.
    public class Ui : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per Ui keeps tests from sharing files; Dispose deletes it with
        /// everything in it.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imcc-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly ExportOptions Form;
        public readonly List<string> Messages = new List<string>();
        readonly Thread closer;
        /// <summary>
        /// The flag is written by Dispose on the test thread and read by the closer thread, hence
        /// volatile.
        /// </summary>
        volatile bool open = true;

        public Ui()
        {
            string book = Path.Combine(Folder, "book.csv");
            // The header names the columns the form reads. Range(3, 10) adds P3 to P12, so the
            // book has twelve rows: Ann, Bob and ten generated contacts.
            File.WriteAllText(book, "firstname,lastname,MiddleName,email01,homephone01,mobilephone01,businessphone01,homepage,businessaddress,notes,nickname\r\n"
                + "Ann,Smith,Lee,ann@example.com,555-0101,555-0102,555-0103,http://ann.example,\"12 High St, Springfield\",\"Likes \"\"tea\"\"; and, cake\",annie\r\n"
                + "Bob,Jones,,bob@example.com,555-0201,,,,,\"line one\nline two\",\r\n"
                + string.Concat(Enumerable.Range(3, 10).Select(i => "P" + i + ",Last" + i + ",M" + i + ",p" + i + "@example.com,555-" + i + ",,,,,note " + i + ",\r\n")));
            Form = Program.CreateExportOptions(book);
            Form.Show();
            closer = new Thread(PassModalWindows) { IsBackground = true };
            closer.Start();
        }

        /// <summary>
        /// Every 50 ms it copies the open-form list, since the list changes while being read. The
        /// passed set handles each window once, because a box stays visible until its posted Close
        /// runs on the UI thread. The message text is read from a non-public field of the box form
        /// before closing it. A folder dialog gets the first child of its first tree node selected
        /// and its accept button clicked.
        /// </summary>
        void PassModalWindows()
        {
            HashSet<Form> passed = new HashSet<Form>();
            while (open)
            {
                foreach (Form window in Application.OpenForms.Cast<Form>().ToArray())
                    if (window.GetType().Name == "MessageBoxForm" && window.IsHandleCreated && window.Visible && passed.Add(window))
                    {
                        // Messages is filled here on the closer thread, so the add is locked.
                        lock (Messages)
                            Messages.Add((string)window.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window));
                        // BeginInvoke runs Close on the thread that owns the window instead of on
                        // this polling thread.
                        window.BeginInvoke((Action)window.Close);
                    }
                    else if (window.GetType().Name == "DialogForm" && window.IsHandleCreated && window.Visible && passed.Add(window))
                        window.BeginInvoke((Action)(() =>
                        {
                            TreeView folders = window.Controls.OfType<TreeView>().First();
                            folders.SelectedNode = folders.Nodes[0].Nodes[0];
                            window.AcceptButton.PerformClick();
                        }));
                Thread.Sleep(50);
            }
        }

        public T Get<T>(string field)
        {
            return (T)typeof(ExportOptions).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(ExportOptions).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Form, value);
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
        }

        // Runs the export that Start Exporting hands to its worker, past the trial message box, into Folder.
        // Its last step opens the folder with Process.Start, which Mono cannot do: that failure is let pass.
        public void Export()
        {
            Set("FolderPath", Folder);
            // The worker handler is called directly with null sender and arguments, on its own
            // thread so the test thread can keep pumping messages in WaitFor. Any exception from
            // the export is dropped along with the Process.Start one, so a test judges the run
            // only by the files it finds.
            MethodInfo export = typeof(ExportOptions).GetMethod("exportContactThread_DoWork", BindingFlags.Instance | BindingFlags.NonPublic);
            Thread worker = new Thread(() =>
            {
                try
                {
                    export.Invoke(Form, new object[] { null, null });
                }
                catch (TargetInvocationException)
                {
                }
            });
            worker.Start();
            WaitFor(() => !worker.IsAlive);
        }

        // Pumps the form's messages until the condition holds; the export's workers report through them.
        public void WaitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                // A failed assertion throws and ends the wait after 60 seconds; DoEvents lets the
                // form handle the workers' reports meanwhile.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // The closer is stopped first and joined, which takes up to one 50 ms sleep. The form
            // is then closed unless Cancel already disposed it, and the folder is removed last.
            open = false;
            closer.Join();
            if (!Form.IsDisposed)
                Form.Close();
            Directory.Delete(Folder, true);
        }
    }
}
