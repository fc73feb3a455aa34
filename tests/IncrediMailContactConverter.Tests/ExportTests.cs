/*
 * Runs each export choice of the form through Ui, against the twelve-row address book that Ui
 * writes. Each test then reads the files back from the test folder: the text .pst, the .msg
 * contacts through MsgReader, and the single and merged vCards. The same tests check that the
 * window opens, that Main with no arguments prints its usage, that the folder must be browsed
 * first, and that Cancel closes the form.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PribeVia;
using Xunit;

namespace IncrediMailContactConverter.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Ann's card as the exporter must write it. N is Surname;Given;Middle, and the comma and
        /// semicolon in the address and note are escaped with a backslash; Bob's card below shows
        /// an empty middle name as ";;;".
        /// </summary>
        const string AnnVCard = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Smith\r\nN:Smith;Ann;Lee;;\r\nEMAIL;TYPE=INTERNET:ann@example.com\r\n"
            + "TEL;TYPE=HOME,VOICE:555-0101\r\nTEL;TYPE=CELL,VOICE:555-0102\r\nTEL;TYPE=WORK,VOICE:555-0103\r\n"
            + "ADR;TYPE=WORK:;;12 High St\\, Springfield;;;;\r\nURL:http://ann.example\r\nNOTE:Likes \"tea\"\\; and\\, cake\r\nEND:VCARD\r\n";

        /// <summary>
        /// The part is escaped so it is matched literally, and matches do not overlap.
        /// </summary>
        static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void Start_OpensTheWindowOnTheAddressBook()
        {
            using (Ui ui = new Ui())
            {
                Assert.True(ui.Form.Visible);
                Assert.Equal("Export Option", ui.Form.Text);
                Assert.NotNull(ui.Form.Icon);
                DataTable book = ui.Form.IncrediMailContactTable;
                // The CSV reader must undo the quoting: row 0 keeps the comma inside the address
                // and turns the doubled quotes in the note into single ones, and row 1 keeps the
                // newline inside its quoted note.
                Assert.Equal(12, book.Rows.Count);
                Assert.Equal("12 High St, Springfield", book.Rows[0]["businessaddress"]);
                Assert.Equal("Likes \"tea\"; and, cake", book.Rows[0]["notes"]);
                Assert.Equal("line one\nline two", book.Rows[1]["notes"]);
            }
            // Main is private and reports through stderr. The writer is put back in finally, so a
            // failing call cannot leave Console.Error redirected for later tests.
            TextWriter stderr = Console.Error;
            StringWriter usage = new StringWriter();
            Console.SetError(usage);
            try
            {
                Assert.Equal(1, typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] }));
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.StartsWith("usage:", usage.ToString());
        }

        [Fact]
        public void Browse_ShowsTheChosenFolder_AndIsAskedForBeforeExporting()
        {
            using (Ui ui = new Ui())
            {
                // Exporting before any folder is chosen gives the one message. Browse then shows
                // the folder that Ui's closer picks, which must be the user's Personal folder.
                ui.Click("btnStartExporting");
                ui.Click("btnBrowse");
                Assert.Equal(new[] { "Browse location to save exported files from Browse button" }, ui.Messages);
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ui.Get<TextBox>("txtSaveLocPath").Text);
            }
        }

        [Fact]
        public void StartExporting_WarnsOfTheTrial_AndExportsTenContacts_OnceWhileItRuns()
        {
            using (Ui ui = new Ui())
            {
                string pst = Path.Combine(ui.Folder, "IncrediMail_Contacts.pst");
                ui.Set("FolderPath", ui.Folder);
                ui.Click("btnStartExporting");
                // The second click lands while the first export runs. There is still one trial
                // message, one .pst and ten cards in it.
                ui.Click("btnStartExporting");
                ui.WaitFor(() => ui.Get<Button>("btnStartExporting").Enabled);
                Assert.Equal(new[] { "50 records will only export in case of Trial Version..." }, ui.Messages);
                Assert.Equal(new[] { pst }, Directory.GetFiles(ui.Folder, "*.pst"));
                Assert.Equal(10, Count(File.ReadAllText(pst), "BEGIN:VCARD"));
            }
        }

        [Fact]
        public void OutlookPst_HoldsTheContactFolder_AndAnExistingFileIsKept()
        {
            using (Ui ui = new Ui())
            {
                ui.Export();
                string text = File.ReadAllText(Path.Combine(ui.Folder, "IncrediMail_Contacts.pst"));
                Assert.StartsWith("Aspose.Email stand-in PST (text), store: IncrediMail_Contacts\r\n", text);
                // The stub's text .pst writes a FOLDER header line, then that folder's cards.
                // Skipping the header line leaves Ann's card first.
                string contactFolder = text.Substring(text.IndexOf("FOLDER IncrediMailContactPST\\Contact [IPF.Contact]\r\n"));
                Assert.StartsWith(AnnVCard, contactFolder.Substring(contactFolder.IndexOf("\r\n") + 2));
                Assert.Equal(10, Count(contactFolder, "BEGIN:VCARD"));

                // A second export into the same folder keeps the first file and writes another
                // whose name starts IncrediMail_Contacts.
                ui.Export();
                Assert.Equal(2, Directory.GetFiles(ui.Folder, "IncrediMail_Contacts*.pst").Length);
            }
        }

        [Fact]
        public void CsvExcel_WritesAnOutlookMsgContactEach()
        {
            using (Ui ui = new Ui())
            {
                ui.Get<RadioButton>("rdCsvExcel").Checked = true;
                ui.Export();
                string folder = Path.Combine(ui.Folder, "Multiple_VCF_Contacts");
                // The .msg files are named by row index, 0.msg to 9.msg; sorting makes the
                // comparison independent of directory order.
                Assert.Equal(Enumerable.Range(0, 10).Select(i => i + ".msg").OrderBy(f => f), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
                using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(Path.Combine(folder, "0.msg")))
                {
                    MsgReader.Outlook.Storage.Contact ann = msg.Contact;
                    Assert.Equal(MsgReader.Outlook.MessageType.Contact, msg.Type);
                    Assert.Equal(new[] { "Ann Smith", "Ann", "Lee", "Smith", "ann@example.com" }, new[] { ann.DisplayName, ann.GivenName, ann.MiddleName, ann.SurName, ann.Email1EmailAddress });
                    Assert.Equal(new[] { "555-0101", "555-0102", "555-0103" }, new[] { ann.HomeTelephoneNumber, ann.CellularTelephoneNumber, ann.BusinessTelephoneNumber });
                    // The book gives Ann only a business address, so the home address must stay
                    // empty.
                    Assert.Equal(new[] { "12 High St, Springfield", null }, new[] { ann.BusinessAddressStreet, ann.HomeAddress });
                    Assert.Equal("Likes \"tea\"; and, cake", msg.BodyText.Trim());
                }
            }
        }

        [Fact]
        public void AppleVcfs_WritesAVCardEach()
        {
            using (Ui ui = new Ui())
            {
                ui.Get<RadioButton>("rdAppleVcf").Checked = true;
                ui.Export();
                string folder = Path.Combine(ui.Folder, "Multiple_VCF_Contacts");
                Assert.Equal(10, Directory.GetFiles(folder).Length);
                Assert.Equal(AnnVCard, File.ReadAllText(Path.Combine(folder, "0.vcf")));
                // Bob's note newline is written as the two characters \n, and his missing middle
                // name leaves the N parts empty.
                Assert.Equal("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Bob Jones\r\nN:Jones;Bob;;;\r\nEMAIL;TYPE=INTERNET:bob@example.com\r\nTEL;TYPE=HOME,VOICE:555-0201\r\n"
                    + "NOTE:line one\\nline two\r\nEND:VCARD\r\n", File.ReadAllText(Path.Combine(folder, "1.vcf")));
            }
        }

        [Fact]
        public void SaveAsVCards_MergesTheContactsIntoOneFile()
        {
            using (Ui ui = new Ui())
            {
                ui.Get<RadioButton>("rdAppleVcf").Checked = true;
                ui.Get<CheckBox>("cbSaveAsVCards").Checked = true;
                ui.Export();
                string merged = File.ReadAllText(Path.Combine(ui.Folder, "IncrediMail_Contacts.vcf"));
                Assert.Equal(10, Count(merged, "BEGIN:VCARD"));
                Assert.Contains(AnnVCard, merged);
                // With the merge box checked, all cards go to one .vcf and the per-contact folder
                // is never made.
                Assert.False(Directory.Exists(Path.Combine(ui.Folder, "Multiple_VCF_Contacts")));
            }
        }

        [Fact]
        public void Cancel_ClosesTheWindow()
        {
            using (Ui ui = new Ui())
            {
                // Cancel closes the form, and Ui.Dispose skips closing a disposed form.
                ui.Click("btnCancel");
                Assert.True(ui.Form.IsDisposed);
            }
        }
    }
}
