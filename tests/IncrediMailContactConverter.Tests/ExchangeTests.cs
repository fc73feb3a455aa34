/*
 * Each test drives the converter's form through Ui and sends its contacts to
 * stubs/exchange-server, a local mailbox server started for that test alone. The checks then read
 * the mailbox JSON file that the server keeps in the test's folder. ExchangeServer is the only
 * link between the two sides: its constructor starts the process and blocks until the server is
 * listening, Contacts reads the file back, and Dispose stops the process. The server must start
 * after Ui, since it keeps its file inside Ui.Folder. Any file written there beforehand is the
 * mailbox the server begins with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace IncrediMailContactConverter.Tests
{
    public class ExchangeTests
    {
        /// <summary>
        /// The C# literal holds one backslash, so this is the text IncrediMailContactPST\Contact,
        /// which Contacts compares with each folder's "Path" in the mailbox file.
        /// </summary>
        const string ContactFolder = "IncrediMailContactPST\\Contact";

        // stubs/exchange-server, started for one test on the port that the test project's App.config names.
        sealed class ExchangeServer : IDisposable
        {
            /// <summary>
            /// The port here must match the 48443 passed to start.sh below; the multiple-vCard test
            /// types this host into the server box.
            /// </summary>
            public const string Host = "localhost:48443";
            public readonly StringBuilder Log = new StringBuilder();
            readonly string mailbox;
            readonly Process server;

            /// <summary>
            /// Walks up from the test binaries until it reaches the folder holding the solution
            /// file, which is where stubs/exchange-server lives. It then starts the server with the
            /// port, the mailbox user, the password and the mailbox file. It pumps the form's
            /// messages until the server's stderr says "serving" or the process ends. The assertion
            /// fails with the captured log if the server has already exited.
            /// </summary>
            public ExchangeServer(Ui ui)
            {
                mailbox = Path.Combine(ui.Folder, "mailbox.json");
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "IncrediMailContactConverter.sln")))
                    root = Path.GetDirectoryName(root);
                server = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "exchange-server", "start.sh") + "\" 48443 ann@example.com secret \"" + mailbox + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                });
                // stderr lines arrive on a pool thread while the test thread reads Log, so both
                // sides take the same lock.
                server.ErrorDataReceived += (sender, line) => { lock (Log) Log.AppendLine(line.Data); };
                server.BeginErrorReadLine();
                ui.WaitFor(() => { lock (Log) return Log.ToString().Contains("serving") || server.HasExited; });
                Assert.False(server.HasExited, Log.ToString());
            }

            /// <summary>
            /// Returns null when no folder has the path and an empty array when the folder exists
            /// without contacts. The wrong-password test relies on null, meaning no folder was ever
            /// created. The mail-folder test relies on an empty array, meaning the folder is there
            /// but refused every contact.
            /// </summary>
            public Dictionary<string, object>[] Contacts(string path)
            {
                object[] folders = (object[])new JavaScriptSerializer().DeserializeObject(File.ReadAllText(mailbox));
                Dictionary<string, object> folder = folders.Cast<Dictionary<string, object>>().SingleOrDefault(f => (string)f["Path"] == path);
                return folder == null ? null : ((object[])folder["Contacts"]).Cast<Dictionary<string, object>>().ToArray();
            }

            /// <summary>
            /// Waiting for exit lets the process finish ending before the next test starts a server
            /// on the same port.
            /// </summary>
            public void Dispose()
            {
                server.Kill();
                server.WaitForExit();
            }
        }

        // Clicks Create PST File twice: the second click comes while the export runs, and starts no second one.
        static void SendToMailbox(Ui ui, ExchangeServer server)
        {
            ui.Click("btnCreatePSTFile");
            ui.Click("btnCreatePSTFile");
            // Start Exporting is enabled again once the send has finished, so this wait marks the
            // end of the whole run.
            ui.WaitFor(() => ui.Get<Button>("btnStartExporting").Enabled);
            Assert.Empty(ui.Messages);
            Assert.Equal("Credentials are ok", ui.Get<Label>("lblCredentialStatus").Text);
            Dictionary<string, object>[] contacts = server.Contacts(ContactFolder);
            // Ten of the address book's twelve rows arrive, the same count that the file exports
            // in ExportTests produce.
            Assert.Equal(10, contacts.Length);
            Dictionary<string, object> ann = contacts[0];
            // The server assigns the id, so it is dropped before the exact comparison. The
            // expected set must match every field sent: Ann's nickname and homepage from the book
            // are not among them, and the e-mail name equals its address.
            ann.Remove("Id");
            Assert.Equal(new Dictionary<string, object>
            {
                { "DisplayName", "Ann Smith" }, { "GivenName", "Ann" }, { "MiddleName", "Lee" }, { "Surname", "Smith" }, { "Body", "Likes \"tea\"; and, cake" },
                { "FileAsMapping", "SurnameCommaGivenName" }, { "EmailAddress1.Name", "ann@example.com" }, { "EmailAddress1.Address", "ann@example.com" },
                { "Business.Street", "12 High St, Springfield" },
                { "HomePhone", "555-0101" }, { "MobilePhone", "555-0102" }, { "BusinessPhone", "555-0103" }
            }, ann);
        }

        [Fact]
        public void SingleVcfEmail_SendsTheContactsByAddressAndAppPassword_ThenStartExportingExportsAgain()
        {
            using (Ui ui = new Ui())
            using (ExchangeServer server = new ExchangeServer(ui))
            {
                ui.Get<RadioButton>("rdSingleVCF").Checked = true;
                ui.Get<TextBox>("txtEmailID").Text = "ann@example.com";
                ui.Get<TextBox>("txtAppPass").Text = "secret";
                SendToMailbox(ui, server);

                // The second run reuses the same form, which must still be open after a send, and
                // writes the .pst into the test folder.
                ui.Get<RadioButton>("rdOutlookPst").Checked = true;
                ui.Set("FolderPath", ui.Folder);
                ui.Click("btnStartExporting");
                Assert.False(ui.Form.IsDisposed);
                ui.WaitFor(() => ui.Get<Button>("btnStartExporting").Enabled);
                Assert.True(File.Exists(Path.Combine(ui.Folder, "IncrediMail_Contacts.pst")));
            }
        }

        [Fact]
        public void MultipleVCards_SendsTheContactsByServerVersionAndUser()
        {
            using (Ui ui = new Ui())
            using (ExchangeServer server = new ExchangeServer(ui))
            {
                ui.Get<RadioButton>("rdMultipleVCF").Checked = true;
                // Typing a server switches this path to the server and version;
                // MissingOrMalformedFields shows that an empty box here is refused.
                ui.Get<TextBox>("txtServer").Text = ExchangeServer.Host;
                ui.Get<ComboBox>("cbExchangeVersion").SelectedItem = "Exchange2010_SP2";
                ui.Get<TextBox>("txtEmailID").Text = "ann@example.com";
                ui.Get<TextBox>("txtAppPass").Text = "secret";
                SendToMailbox(ui, server);
                // The server logs one line per request, and every POST line must show the version
                // chosen in the combo box.
                lock (server.Log)
                    Assert.All(server.Log.ToString().Split('\n').Where(line => line.Contains("POST")), line => Assert.Contains("RequestServerVersion=Exchange2010_SP2", line));
            }
        }

        [Fact]
        public void MailFolderOfTheSameName_RefusesTheContacts_AndSaysSo()
        {
            using (Ui ui = new Ui())
            {
                // The mailbox is seeded before the server starts so that it begins with these
                // folders. After C# and JSON unescaping, the second folder's name is
                // IncrediMailContactPST\Contact with one backslash, the same text as
                // ContactFolder. Its class, IPF.Note, makes it a mail folder.
                File.WriteAllText(Path.Combine(ui.Folder, "mailbox.json"), "[{\"Id\":\"msgfolderroot\",\"ParentId\":null,\"DisplayName\":\"Top\",\"FolderClass\":\"IPF.Note\",\"Contacts\":[]},"
                    + "{\"Id\":\"mail\",\"ParentId\":\"msgfolderroot\",\"DisplayName\":\"IncrediMailContactPST\\\\Contact\",\"FolderClass\":\"IPF.Note\",\"Contacts\":[]}]");
                using (ExchangeServer server = new ExchangeServer(ui))
                {
                    ui.Get<RadioButton>("rdSingleVCF").Checked = true;
                    ui.Get<TextBox>("txtEmailID").Text = "ann@example.com";
                    ui.Get<TextBox>("txtAppPass").Text = "secret";
                    ui.Click("btnCreatePSTFile");
                    ui.WaitFor(() => ui.Get<Button>("btnStartExporting").Enabled);
                    // Each of the ten contacts is refused on its own, so the form shows one
                    // message per contact instead of stopping at the first.
                    Assert.Equal(Enumerable.Repeat("The Exchange server answered 400 ErrorCannotCreateContactInNonContactFolder", 10), ui.Messages);
                    Assert.Empty(server.Contacts(ContactFolder));
                }
            }
        }

        [Fact]
        public void WrongPassword_ShowsTheRefusal_AndWritesNothing()
        {
            using (Ui ui = new Ui())
            using (ExchangeServer server = new ExchangeServer(ui))
            {
                ui.Get<RadioButton>("rdSingleVCF").Checked = true;
                ui.Get<TextBox>("txtEmailID").Text = "ann@example.com";
                ui.Get<TextBox>("txtAppPass").Text = "wrong";
                ui.Click("btnCreatePSTFile");
                // The 401 from the first call is shown, then the form's own connection message,
                // and the credential label keeps its default text.
                Assert.Equal(new[] { "The Exchange server answered 401 Unauthorized", "Unable to connect due to following reason:, please go to FAQ section and try again." }, ui.Messages);
                Assert.Equal("for gmail.com", ui.Get<Label>("lblCredentialStatus").Text);
                // Null rather than empty: nothing was created after the refusal.
                Assert.Null(server.Contacts(ContactFolder));
            }
        }

        [Fact]
        public void MissingOrMalformedFields_AreAskedFor()
        {
            using (Ui ui = new Ui())
            {
                ui.Get<RadioButton>("rdSingleVCF").Checked = true;
                // Each click gives exactly one message, in click order. First the empty address is
                // refused, then the address without an @, then multiple vCards with no server
                // text.
                ui.Click("btnCreatePSTFile");
                ui.Get<TextBox>("txtEmailID").Text = "ann at example.com";
                ui.Get<TextBox>("txtAppPass").Text = "secret";
                ui.Click("btnCreatePSTFile");
                ui.Get<RadioButton>("rdMultipleVCF").Checked = true;
                ui.Click("btnCreatePSTFile");
                Assert.Equal(new[] { "Please enter email Id", "Please enter valid email Id", "Please enter folder path" }, ui.Messages);
            }
        }
    }
}
