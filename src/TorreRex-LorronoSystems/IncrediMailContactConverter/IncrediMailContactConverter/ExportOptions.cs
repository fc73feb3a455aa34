/*
 * Presents a dialog that exports the rows of a contact DataTable, supplied by the caller through
 * IncrediMailContactTable, to a PST file, to per-contact .msg or .vcf files, to one merged .vcf
 * file, or into an Exchange mailbox over EWS. The radio buttons set the exportOption and ewsMode
 * strings. Start Exporting runs exportContactThread_DoWork on a BackgroundWorker. Create PST File
 * first checks credentials synchronously through connectEWS and then runs
 * exportToExchangeThread_DoWork. Every path turns each DataRow into an Aspose MapiContact with
 * GetMapiContact, and the pst, folderInfo, destFolderEWS and static service fields carry state
 * from the set-up calls into the per-row loops, so set-up must run first; when SoftwareAs is not
 * Premium, each export loop stops once its counter reaches ten.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.Exchange.WebServices;
using Microsoft.Exchange.WebServices.Data;
using Aspose.Email;
using Aspose.Email.Mapi;
using Lorrono;
using Aspose.Email.Storage.Pst;

namespace PribeVia
{
    public partial class ExportOptions : Form
    {
        #region automatic code
        /// <summary>
        /// Releases the designer container when disposing is true and then lets Form release its
        /// own resources. The null check is needed because InitializeComponent never assigns
        /// components, so it stays null unless something else sets it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, places it at fixed pixel coordinates and wires the event handlers.
        /// Layout is suspended on the form and on the three group containers, so sizes are worked
        /// out once in the ResumeLayout and PerformLayout calls at the end. The starting state
        /// matters to the handlers: rdOutlookPst starts checked, so exportOption begins on the PST
        /// branch. txtSaveLocPath is disabled, so only Browse fills it, and the server and version
        /// inputs stay disabled until the multiple-vCard option enables them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportOptions));
            grpOutLoc = new GroupBox();
            btnBrowse = new Button();
            txtSaveLocPath = new TextBox();
            lblSaveLocation = new Label();
            lblOptionExport = new Label();
            tblDataFields = new TableLayoutPanel();
            rdSingleVCF = new RadioButton();
            rdOutlookPst = new RadioButton();
            rdAppleVcf = new RadioButton();
            rdCsvExcel = new RadioButton();
            cbSaveAsVCards = new CheckBox();
            rdMultipleVCF = new RadioButton();
            grpProgress = new GroupBox();
            pbarExportStatus = new ProgressBar();
            lblExportStatus = new Label();
            lblIfPSTOption = new Label();
            grpIfPST = new GroupBox();
            lblCredentialStatus = new Label();
            label3 = new Label();
            lblIfIMAPFolder = new Label();
            cbExchangeVersion = new ComboBox();
            txtServer = new TextBox();
            lblServer = new Label();
            txtAppPass = new TextBox();
            txtEmailID = new TextBox();
            label2 = new Label();
            lblUserName = new Label();
            btnCreatePSTFile = new Button();
            btnStartExporting = new Button();
            btnCancel = new Button();
            grpOutLoc.SuspendLayout();
            tblDataFields.SuspendLayout();
            grpProgress.SuspendLayout();
            grpIfPST.SuspendLayout();
            SuspendLayout();
            // 
            // grpOutLoc
            // 
            grpOutLoc.Controls.Add(btnBrowse);
            grpOutLoc.Controls.Add(txtSaveLocPath);
            grpOutLoc.Location = new System.Drawing.Point(6, 30);
            grpOutLoc.Name = "grpOutLoc";
            grpOutLoc.Size = new System.Drawing.Size(411, 48);
            grpOutLoc.TabIndex = 1;
            grpOutLoc.TabStop = false;
            // 
            // btnBrowse
            // 
            btnBrowse.BackColor = System.Drawing.Color.FromArgb(0, 140, 186);
            btnBrowse.FlatStyle = FlatStyle.Flat;
            btnBrowse.ForeColor = System.Drawing.Color.White;
            btnBrowse.Location = new System.Drawing.Point(328, 13);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new System.Drawing.Size(75, 26);
            btnBrowse.TabIndex = 1;
            btnBrowse.Text = "Browse";
            btnBrowse.UseVisualStyleBackColor = false;
            btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
            // 
            // txtSaveLocPath
            // 
            txtSaveLocPath.Enabled = false;
            txtSaveLocPath.Location = new System.Drawing.Point(6, 17);
            txtSaveLocPath.Name = "txtSaveLocPath";
            txtSaveLocPath.Size = new System.Drawing.Size(316, 20);
            txtSaveLocPath.TabIndex = 0;
            // 
            // lblSaveLocation
            // 
            lblSaveLocation.AutoSize = true;
            lblSaveLocation.Location = new System.Drawing.Point(7, 16);
            lblSaveLocation.Name = "lblSaveLocation";
            lblSaveLocation.Size = new System.Drawing.Size(127, 13);
            lblSaveLocation.TabIndex = 2;
            lblSaveLocation.Text = "Export File Save Location:";
            // 
            // lblOptionExport
            // 
            lblOptionExport.AutoSize = true;
            lblOptionExport.Location = new System.Drawing.Point(7, 84);
            lblOptionExport.Name = "lblOptionExport";
            lblOptionExport.Size = new System.Drawing.Size(76, 13);
            lblOptionExport.TabIndex = 3;
            lblOptionExport.Text = "Export Option";
            // 
            // tblDataFields
            // 
            tblDataFields.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
            tblDataFields.ColumnCount = 2;
            tblDataFields.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 42.711f));
            tblDataFields.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 57.289f));
            tblDataFields.Controls.Add(rdSingleVCF, 0, 2);
            tblDataFields.Controls.Add(rdOutlookPst, 0, 0);
            tblDataFields.Controls.Add(rdAppleVcf, 0, 1);
            tblDataFields.Controls.Add(rdCsvExcel, 1, 0);
            tblDataFields.Controls.Add(cbSaveAsVCards, 1, 1);
            tblDataFields.Controls.Add(rdMultipleVCF, 1, 2);
            tblDataFields.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            tblDataFields.Location = new System.Drawing.Point(10, 103);
            tblDataFields.Name = "tblDataFields";
            tblDataFields.RowCount = 3;
            tblDataFields.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 52.83019f));
            tblDataFields.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 47.16981f));
            tblDataFields.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            tblDataFields.Size = new System.Drawing.Size(409, 80);
            tblDataFields.TabIndex = 4;
            tblDataFields.Paint += new System.Windows.Forms.PaintEventHandler(tblDataFields_Paint);
            // 
            // rdSingleVCF
            // 
            rdSingleVCF.AutoSize = true;
            rdSingleVCF.Location = new System.Drawing.Point(5, 57);
            rdSingleVCF.Name = "rdSingleVCF";
            rdSingleVCF.Size = new System.Drawing.Size(115, 17);
            rdSingleVCF.TabIndex = 5;
            rdSingleVCF.TabStop = true;
            rdSingleVCF.Text = "Single VCF (Email)";
            rdSingleVCF.UseVisualStyleBackColor = true;
            rdSingleVCF.CheckedChanged += new System.EventHandler(rdSingleVCF_CheckedChanged);
            // 
            // rdOutlookPst
            // 
            rdOutlookPst.AutoSize = true;
            rdOutlookPst.Checked = true;
            rdOutlookPst.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            rdOutlookPst.Location = new System.Drawing.Point(5, 5);
            rdOutlookPst.Name = "rdOutlookPst";
            rdOutlookPst.Size = new System.Drawing.Size(90, 17);
            rdOutlookPst.TabIndex = 0;
            rdOutlookPst.TabStop = true;
            rdOutlookPst.Text = "Outlook (.pst)";
            rdOutlookPst.UseVisualStyleBackColor = true;
            rdOutlookPst.CheckedChanged += new System.EventHandler(rdOutlookPst_CheckedChanged);
            // 
            // rdAppleVcf
            // 
            rdAppleVcf.AutoSize = true;
            rdAppleVcf.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            rdAppleVcf.Location = new System.Drawing.Point(5, 32);
            rdAppleVcf.Name = "rdAppleVcf";
            rdAppleVcf.Size = new System.Drawing.Size(93, 17);
            rdAppleVcf.TabIndex = 9;
            rdAppleVcf.Text = "Apple VCF(s)";
            rdAppleVcf.UseVisualStyleBackColor = true;
            rdAppleVcf.CheckedChanged += new System.EventHandler(rdAppleVcf_CheckedChanged);
            // 
            // rdCsvExcel
            // 
            rdCsvExcel.AutoSize = true;
            rdCsvExcel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            rdCsvExcel.Location = new System.Drawing.Point(179, 5);
            rdCsvExcel.Name = "rdCsvExcel";
            rdCsvExcel.Size = new System.Drawing.Size(93, 17);
            rdCsvExcel.TabIndex = 2;
            rdCsvExcel.Text = "CSV (Excel)";
            rdCsvExcel.UseVisualStyleBackColor = true;
            rdCsvExcel.CheckedChanged += new System.EventHandler(rdCsvExcel_CheckedChanged);
            // 
            // cbSaveAsVCards
            // 
            cbSaveAsVCards.AutoSize = true;
            cbSaveAsVCards.Location = new System.Drawing.Point(179, 32);
            cbSaveAsVCards.Name = "cbSaveAsVCards";
            cbSaveAsVCards.Size = new System.Drawing.Size(212, 17);
            cbSaveAsVCards.TabIndex = 10;
            cbSaveAsVCards.Text = "Save As vCards (Export as individual .vcf files)";
            cbSaveAsVCards.UseVisualStyleBackColor = true;
            // 
            // rdMultipleVCF
            // 
            rdMultipleVCF.AutoSize = true;
            rdMultipleVCF.Location = new System.Drawing.Point(179, 57);
            rdMultipleVCF.Name = "rdMultipleVCF";
            rdMultipleVCF.Size = new System.Drawing.Size(174, 17);
            rdMultipleVCF.TabIndex = 11;
            rdMultipleVCF.TabStop = true;
            rdMultipleVCF.Text = "Multiple vCards (Gmail/Yahoo)";
            rdMultipleVCF.UseVisualStyleBackColor = true;
            rdMultipleVCF.CheckedChanged += new System.EventHandler(rdMultipleVCF_CheckedChanged);
            // 
            // grpProgress
            // 
            grpProgress.Controls.Add(pbarExportStatus);
            grpProgress.Controls.Add(lblExportStatus);
            grpProgress.ForeColor = System.Drawing.Color.Gray;
            grpProgress.Location = new System.Drawing.Point(6, 376);
            grpProgress.Name = "grpProgress";
            grpProgress.Size = new System.Drawing.Size(413, 62);
            grpProgress.TabIndex = 5;
            grpProgress.TabStop = false;
            // 
            // pbarExportStatus
            // 
            pbarExportStatus.Location = new System.Drawing.Point(7, 39);
            pbarExportStatus.Name = "pbarExportStatus";
            pbarExportStatus.Size = new System.Drawing.Size(393, 9);
            pbarExportStatus.TabIndex = 1;
            // 
            // lblExportStatus
            // 
            lblExportStatus.AutoSize = true;
            lblExportStatus.Location = new System.Drawing.Point(8, 16);
            lblExportStatus.Name = "lblExportStatus";
            lblExportStatus.Size = new System.Drawing.Size(67, 13);
            lblExportStatus.TabIndex = 0;
            lblExportStatus.Text = "Export Status";
            // 
            // lblIfPSTOption
            // 
            lblIfPSTOption.AutoSize = true;
            lblIfPSTOption.Location = new System.Drawing.Point(17, 358);
            lblIfPSTOption.Name = "lblIfPSTOption";
            lblIfPSTOption.Size = new System.Drawing.Size(84, 13);
            lblIfPSTOption.TabIndex = 6;
            lblIfPSTOption.Text = "If PST Option is On";
            // 
            // grpIfPST
            // 
            grpIfPST.Controls.Add(lblCredentialStatus);
            grpIfPST.Controls.Add(label3);
            grpIfPST.Controls.Add(lblIfIMAPFolder);
            grpIfPST.Controls.Add(cbExchangeVersion);
            grpIfPST.Controls.Add(txtServer);
            grpIfPST.Controls.Add(lblServer);
            grpIfPST.Controls.Add(txtAppPass);
            grpIfPST.Controls.Add(txtEmailID);
            grpIfPST.Controls.Add(label2);
            grpIfPST.Controls.Add(lblUserName);
            grpIfPST.Controls.Add(btnCreatePSTFile);
            grpIfPST.ForeColor = System.Drawing.Color.Gray;
            grpIfPST.Location = new System.Drawing.Point(6, 189);
            grpIfPST.Name = "grpIfPST";
            grpIfPST.Size = new System.Drawing.Size(411, 168);
            grpIfPST.TabIndex = 7;
            grpIfPST.TabStop = false;
            grpIfPST.Text = "If \"PST to Exchange Server\" in use";
            grpIfPST.Enter += new System.EventHandler(grpIfPST_Enter);
            // 
            // lblCredentialStatus
            // 
            lblCredentialStatus.AutoSize = true;
            lblCredentialStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            lblCredentialStatus.ForeColor = System.Drawing.Color.Green;
            lblCredentialStatus.Location = new System.Drawing.Point(139, 139);
            lblCredentialStatus.Name = "lblCredentialStatus";
            lblCredentialStatus.Size = new System.Drawing.Size(79, 13);
            lblCredentialStatus.TabIndex = 24;
            lblCredentialStatus.Text = "for gmail.com";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            label3.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            label3.Location = new System.Drawing.Point(12, 137);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(75, 13);
            label3.TabIndex = 23;
            label3.Text = "App Password";
            // 
            // lblIfIMAPFolder
            // 
            lblIfIMAPFolder.AutoSize = true;
            lblIfIMAPFolder.Enabled = false;
            lblIfIMAPFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblIfIMAPFolder.ForeColor = System.Drawing.Color.Gray;
            lblIfIMAPFolder.Location = new System.Drawing.Point(11, 51);
            lblIfIMAPFolder.Name = "lblIfIMAPFolder";
            lblIfIMAPFolder.Size = new System.Drawing.Size(122, 17);
            lblIfIMAPFolder.TabIndex = 22;
            lblIfIMAPFolder.Text = "If IMAP folder In use";
            // 
            // cbExchangeVersion
            // 
            cbExchangeVersion.DropDownStyle = ComboBoxStyle.DropDownList;
            cbExchangeVersion.Enabled = false;
            cbExchangeVersion.FormattingEnabled = true;
            cbExchangeVersion.Items.AddRange(new object[] { "Exchange2007_SP1", "Exchange2010", "Exchange2010_SP1", "Exchange2010_SP2", "Exchange2013", "Exchange2013_SP1" });
            cbExchangeVersion.Location = new System.Drawing.Point(142, 52);
            cbExchangeVersion.Name = "cbExchangeVersion";
            cbExchangeVersion.Size = new System.Drawing.Size(254, 21);
            cbExchangeVersion.TabIndex = 21;
            // 
            // txtServer
            // 
            txtServer.Enabled = false;
            txtServer.Location = new System.Drawing.Point(142, 28);
            txtServer.Name = "txtServer";
            txtServer.Size = new System.Drawing.Size(254, 20);
            txtServer.TabIndex = 20;
            // 
            // lblServer
            // 
            lblServer.AutoSize = true;
            lblServer.Enabled = false;
            lblServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblServer.ForeColor = System.Drawing.Color.Gray;
            lblServer.Location = new System.Drawing.Point(11, 29);
            lblServer.Name = "lblServer";
            lblServer.Size = new System.Drawing.Size(88, 17);
            lblServer.TabIndex = 19;
            lblServer.Text = "Server";
            // 
            // txtAppPass
            // 
            txtAppPass.Location = new System.Drawing.Point(142, 104);
            txtAppPass.Name = "txtAppPass";
            txtAppPass.Size = new System.Drawing.Size(254, 20);
            txtAppPass.TabIndex = 18;
            txtAppPass.UseSystemPasswordChar = true;
            // 
            // txtEmailID
            // 
            txtEmailID.Location = new System.Drawing.Point(142, 79);
            txtEmailID.Name = "txtEmailID";
            txtEmailID.Size = new System.Drawing.Size(254, 20);
            txtEmailID.TabIndex = 17;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.ForeColor = System.Drawing.Color.Gray;
            label2.Location = new System.Drawing.Point(11, 102);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(81, 17);
            label2.TabIndex = 16;
            label2.Text = "App Password";
            // 
            // lblUserName
            // 
            lblUserName.AutoSize = true;
            lblUserName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblUserName.ForeColor = System.Drawing.Color.Gray;
            lblUserName.Location = new System.Drawing.Point(11, 76);
            lblUserName.Name = "lblUserName";
            lblUserName.Size = new System.Drawing.Size(79, 17);
            lblUserName.TabIndex = 15;
            lblUserName.Text = "Email ID";
            // 
            // btnCreatePSTFile
            // 
            btnCreatePSTFile.BackColor = System.Drawing.Color.FromArgb(0, 140, 186);
            btnCreatePSTFile.FlatStyle = FlatStyle.Flat;
            btnCreatePSTFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnCreatePSTFile.ForeColor = System.Drawing.Color.White;
            btnCreatePSTFile.Location = new System.Drawing.Point(255, 130);
            btnCreatePSTFile.Name = "btnCreatePSTFile";
            btnCreatePSTFile.Size = new System.Drawing.Size(141, 28);
            btnCreatePSTFile.TabIndex = 13;
            btnCreatePSTFile.Text = "Create PST File";
            btnCreatePSTFile.UseVisualStyleBackColor = false;
            btnCreatePSTFile.Click += new System.EventHandler(btnCreatePSTFile_Click);
            // 
            // btnStartExporting
            // 
            btnStartExporting.BackColor = System.Drawing.Color.FromArgb(0, 140, 186);
            btnStartExporting.FlatStyle = FlatStyle.Flat;
            btnStartExporting.ForeColor = System.Drawing.Color.White;
            btnStartExporting.Location = new System.Drawing.Point(101, 443);
            btnStartExporting.Name = "btnStartExporting";
            btnStartExporting.Size = new System.Drawing.Size(125, 33);
            btnStartExporting.TabIndex = 8;
            btnStartExporting.Text = "Start Exporting";
            btnStartExporting.UseVisualStyleBackColor = false;
            btnStartExporting.Click += new System.EventHandler(btnStartExporting_Click);
            // 
            // btnCancel
            // 
            btnCancel.BackColor = System.Drawing.Color.Gray;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.ForeColor = System.Drawing.Color.White;
            btnCancel.Location = new System.Drawing.Point(231, 443);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(104, 33);
            btnCancel.TabIndex = 9;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // ExportOptions
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(428, 484);
            Controls.Add(tblDataFields);
            Controls.Add(btnCancel);
            Controls.Add(btnStartExporting);
            Controls.Add(grpIfPST);
            Controls.Add(lblIfPSTOption);
            Controls.Add(grpProgress);
            Controls.Add(lblOptionExport);
            Controls.Add(lblSaveLocation);
            Controls.Add(grpOutLoc);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "ExportOptions";
            Text = "Export Option";
            Load += new System.EventHandler(ExportOptions_Load);
            grpOutLoc.ResumeLayout(false);
            grpOutLoc.PerformLayout();
            tblDataFields.ResumeLayout(false);
            tblDataFields.PerformLayout();
            grpProgress.ResumeLayout(false);
            grpProgress.PerformLayout();
            grpIfPST.ResumeLayout(false);
            grpIfPST.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        /// <summary>
        /// Designer container released in Dispose; InitializeComponent does not create it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox grpOutLoc;
        private System.Windows.Forms.Label lblSaveLocation;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtSaveLocPath;
        private System.Windows.Forms.Label lblOptionExport;
        /// <summary>
        /// Two-column grid holding the export choices; the choice that runs is decided by the
        /// CheckedChanged handlers of the radio buttons inside it, not by the grid.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tblDataFields;
        private System.Windows.Forms.RadioButton rdSingleVCF;
        private System.Windows.Forms.RadioButton rdOutlookPst;
        private System.Windows.Forms.RadioButton rdAppleVcf;
        private System.Windows.Forms.RadioButton rdCsvExcel;
        private System.Windows.Forms.GroupBox grpProgress;
        private System.Windows.Forms.ProgressBar pbarExportStatus;
        private System.Windows.Forms.Label lblExportStatus;
        private System.Windows.Forms.Label lblIfPSTOption;
        private System.Windows.Forms.GroupBox grpIfPST;
        private System.Windows.Forms.Button btnStartExporting;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Enabled only while rdAppleVcf is checked. When ticked, the vCard branch stages files in
        /// a temporary folder and merges them into one file instead of leaving one file per
        /// contact.
        /// </summary>
        private System.Windows.Forms.CheckBox cbSaveAsVCards;
        private System.Windows.Forms.RadioButton rdMultipleVCF;
        /// <summary>
        /// Its text reaches getExchangeVersion through connectEWS; text that matches no list entry,
        /// including empty text, maps to Exchange2010_SP1.
        /// </summary>
        private System.Windows.Forms.ComboBox cbExchangeVersion;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Label lblServer;
        /// <summary>
        /// Masked input whose text becomes the password in WebCredentials for both Exchange modes.
        /// </summary>
        private System.Windows.Forms.TextBox txtAppPass;
        private System.Windows.Forms.TextBox txtEmailID;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblIfIMAPFolder;
        private System.Windows.Forms.Button btnCreatePSTFile;
        private System.Windows.Forms.Label lblCredentialStatus;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// EWS folder resolved once at the start of exportToExchangeThread_DoWork; while it is
        /// null, exportContactToEws sends nothing.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Folder destFolderEWS;
        /// <summary>
        /// PST folder that receives the contacts. CreateNewPSTFile may set it, CreateTopStructure
        /// then replaces it with the deepest folder of the target path, and the PST loop reads it.
        /// </summary>
        private Aspose.Email.Storage.Pst.FolderInfo folderInfo;
        /// <summary>
        /// Open PST store shared by CreateNewPSTFile, CreatePstFolderPath, CreateTopStructure and
        /// PSTDispose. It must be created before the folder helpers walk it, and PSTDispose closes
        /// it after the PST loop.
        /// </summary>
        private Aspose.Email.Storage.Pst.PersonalStorage pst;
        #endregion

        /// <summary>
        /// Output directory chosen in Browse. An empty value blocks Start Exporting, and the PST,
        /// the merged vCard and the per-contact folders are all placed under it.
        /// </summary>
        string FolderPath = "";
        string saveLocPath = "";
        /// <summary>
        /// Set by Cancel when its caption is B&amp;ack. The export worker then closes the form when
        /// it finishes, instead of opening the output folder. Load resets it.
        /// </summary>
        bool isSaveLoc = false;
        /// <summary>
        /// Selects the branch in exportContactThread_DoWork: SVCF writes a PST, SMCF writes one
        /// .msg per contact, and any other value takes the vCard branch.
        /// </summary>
        string exportOption = @"SVCF";
        /// <summary>
        /// EWS uses the endpoint from application settings and requires a well-formed email
        /// address. MBX builds the endpoint from txtServer and uses the chosen Exchange version.
        /// </summary>
        string ewsMode = @"EWS";
        /// <summary>
        /// Result of the last credential check. It is written on the thread started by connectEWS
        /// and read by btnCreatePSTFile_Click only after that thread has ended.
        /// </summary>
        bool bStatus;
        /// <summary>
        /// Static, so every instance of this form shares one ExchangeService. configureEWS sets it
        /// to null before rebuilding it, and the static createContactItem reads it directly.
        /// </summary>
        private static ExchangeService service = new ExchangeService();
        /// <summary>
        /// The four ews fields are copies of the credential inputs made by connectEWS, so
        /// configureEWS, which takes no parameters, can read them on its own thread.
        /// </summary>
        string ewsUser = "";
        string ewsPass = "";
        string ewsVersion = "";
        string ewsServer = "";
        /// <summary>
        /// Cleared by connectEWS and inserted into the connection-failure message.
        /// </summary>
        string error = @"";
        /// <summary>
        /// Long-time pattern written into dateTimeFormatInfo by convertStringToDateTime.
        /// </summary>
        static string _ExchangeLongTimePattern = @"yyyy'-'MM'-'dd hh':'mm':'ss tt";
        static System.Globalization.DateTimeFormatInfo dateTimeFormatInfo = new System.Globalization.DateTimeFormatInfo();
        /// <summary>
        /// Contact rows to export, set by the caller before any export runs. GetMapiContact matches
        /// its column names. If the table is null, the file worker goes straight to its closing
        /// step.
        /// </summary>
        public DataTable IncrediMailContactTable { get; set; }
        /// <summary>
        /// Any value other than Premium limits every export loop to ten rows and makes Start
        /// Exporting show a notice first.
        /// </summary>
        public string SoftwareAs { get; set; }
        /// <summary>
        /// Base directory for the CTemp staging folder used when individual vCards are merged into
        /// one file.
        /// </summary>
        public string tempPath { get; set; }
        /// <summary>
        /// Used both as the file name stem in getPSTPath and as the store display name in
        /// CreateNewPSTFile. An empty name skips the renaming and the creation of the predefined
        /// Contacts folder.
        /// </summary>
        public string DestinationStoreName { get; set; }
        public Lisense License { get; set; }
        /// <summary>
        /// Supplies pd_title, the caption of most message boxes here, so it must be set before any
        /// validation message can appear.
        /// </summary>
        public Product Product { get; set; }
        /// <summary>
        /// Resets the working fields to the same values their initializers already give and then
        /// builds the controls. Load sets the export option again when the form is shown.
        /// </summary>
        public ExportOptions()
        {
            saveLocPath = "";
            exportOption = @"SVCF";
            ewsMode = @"EWS";
            ewsUser = "";
            ewsPass = "";
            ewsVersion = "";
            ewsServer = "";
            error = "";
            InitializeComponent();
        }
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // A fresh dialog is created on every click. Cancelling leaves both FolderPath and the
            // text box as they were.
            FolderBrowserDialog fb = new FolderBrowserDialog();
            if (fb.ShowDialog() == DialogResult.OK)
            {
                //save the location
                FolderPath = fb.SelectedPath;
                // FolderPath takes the selection even when it is empty; the text box is updated
                // only for a non-empty one.
                if (FolderPath != "")
                {
                    txtSaveLocPath.Text = FolderPath;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Compares the raw caption, ampersand included, so only the exact text B&ack takes
            // this branch. That branch defers closing to the end of the running export instead of
            // closing now.
            if (btnCancel.Text == @"B&ack")
            {
                isSaveLoc = true;
            }
            else
            {
                this.Close();
            }
        }

        private void ExportOptions_Load(object sender, EventArgs e)
        {
            // Puts the dialog in the PST-export state: the vCard checkbox and the Exchange group
            // stay disabled until their radio buttons enable them.
            isSaveLoc = false;
            cbSaveAsVCards.Enabled = false;
            grpIfPST.Enabled = false;
            exportOption = @"SVCF";
        }
        #region IncrediMail
        /// <summary>
        /// Selects the PST branch of exportContactThread_DoWork.
        /// </summary>
        private void rdOutlookPst_CheckedChanged(object sender, EventArgs e)
        {
            exportOption = @"SVCF";
        }
        /// <summary>
        /// Selects the branch that saves one Unicode .msg file per contact.
        /// </summary>
        private void rdCsvExcel_CheckedChanged(object sender, EventArgs e)
        {
            exportOption = @"SMCF";
        }
        /// <summary>
        /// Selects the vCard branch and ties cbSaveAsVCards to this button's Checked state, so the
        /// merge option is available only while this choice is active.
        /// </summary>
        private void rdAppleVcf_CheckedChanged(object sender, EventArgs e)
        {
            exportOption = @"CSV";
            if (rdAppleVcf.Checked)
            {
                cbSaveAsVCards.Enabled = true;
            }
            else
                cbSaveAsVCards.Enabled = false;
        }

        /// <summary>
        /// Removes commas and parses with DateTime.Parse, which uses the current culture. A null or
        /// empty string returns the current local time instead of failing, while text that cannot
        /// be parsed throws FormatException.
        /// </summary>
        public DateTime convertStringToDateTime(string dateTimeInString)
        {
            if (!string.IsNullOrEmpty(dateTimeInString))
            {
                dateTimeInString = dateTimeInString.Replace(",", "");
                dateTimeFormatInfo.LongTimePattern = _ExchangeLongTimePattern;
                return DateTime.Parse(dateTimeInString);
            }

            return System.DateTime.Now;
        }

        /// <summary>
        /// Starts the file-based export off the UI thread. The caption check strips mnemonic
        /// ampersands, so both Start Exporting and &amp;Start Exporting start a run; any other
        /// caption closes the dialog.
        /// </summary>
        private void btnStartExporting_Click(object sender, EventArgs e)
        {

            // Stops here until Browse has supplied a directory, because every output path is
            // combined with FolderPath.
            if (FolderPath == "")
            {
                MessageBox.Show("Browse location to save exported files from Browse button", Product.pd_title);
                return;
            }
            if (btnStartExporting.Text.Replace(@"&", "") == @"Start Exporting")
            {
                // Non-Premium runs show this notice first; the row limit itself is applied inside
                // each loop of the worker.
                if (SoftwareAs != "Premium")
                {
                    MessageBox.Show("50 records will only export in case of Trial Version...", Product.pd_title);
                }
                BackgroundWorker exportThread = new BackgroundWorker();
                exportThread.DoWork += new DoWorkEventHandler(exportContactThread_DoWork);
                // The button is disabled before RunWorkerAsync and re-enabled on completion. This
                // keeps a second worker from sharing pst, folderInfo and the progress controls
                // with a run already in progress.
                exportThread.RunWorkerCompleted += delegate { btnStartExporting.Enabled = true; };
                btnStartExporting.Enabled = false;
                exportThread.RunWorkerAsync();
            }
            else
                this.Close();
        }
        #endregion

        #region IncrediMail
        /// <summary>
        /// Opens or creates the PST at FileToDatabase and keeps it in pst. A missing file is
        /// created in Unicode format. An existing file is opened for writing, and if opening throws
        /// for any reason the file is deleted and recreated, so its previous contents are lost.
        /// </summary>
        void CreateNewPSTFile(String FileToDatabase, String FileToStoreName)
        {
            if (!File.Exists(FileToDatabase))
            {
                pst = PersonalStorage.Create(FileToDatabase, FileFormatVersion.Unicode);
            }
            else
            {
                try
                {
                    pst = PersonalStorage.FromFile(FileToDatabase, true);
                }
                catch
                {
                    File.Delete(FileToDatabase);
                    pst = PersonalStorage.Create(FileToDatabase, FileFormatVersion.Unicode);
                }
            }

            // With a non-empty store name, the store display name is changed and a predefined
            // Contacts folder is created into folderInfo. Errors from creating that folder are
            // swallowed and leave folderInfo unchanged.
            if (FileToStoreName != "")
            {
                pst.Store.ChangeDisplayName(FileToStoreName);
                try
                {
                    folderInfo = pst.CreatePredefinedFolder("Contacts", StandardIpmFolder.Contacts);
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Builds FolderPath\DestinationStoreName.pst. If that file already exists, it appends
        /// DateTime.Now.ToString() with slashes, backslashes, colons and spaces removed, so a new
        /// export does not reopen an earlier export's file.
        /// </summary>
        public string getPSTPath()
        {
            string PSTPath = Path.Combine(FolderPath, DestinationStoreName + @".pst");
            if (File.Exists(PSTPath))
            {
                string a = DateTime.Now.ToString();
                a = a.Replace("/", "");
                a = a.Replace(@"\", "");
                a = a.Replace(":", "");
                a = a.Replace(@" ", "");
                PSTPath = Path.Combine(FolderPath, DestinationStoreName + a + @".pst");


            }
            return PSTPath;
        }
        /// <summary>
        /// Closes the store held in pst once the PST loop has finished. Any exception, including
        /// one raised because pst is null, is swallowed.
        /// </summary>
        private void PSTDispose()
        {
            try
            {
                pst.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks folderPath one separator-delimited segment at a time from the PST root, moving
        /// into a child with the same display name or adding the child if it is missing. The
        /// strMBType chain maps every name it recognises to Contact, so created folders get
        /// container class IPF.Contact. An unrecognised non-empty type is kept as is, giving
        /// IPF.&lt;type&gt;. The method returns the root folder's full path, not the deepest
        /// folder.
        /// </summary>
        string CreatePstFolderPath(string folderPath, String strMBType)
        {
            // For IncrediMailContactPST\Contact the split gives two segments: the first is found
            // or created under the root, and the second under the first.
            string[] directories = folderPath.Split(Path.DirectorySeparatorChar);
            string DefaultFolderType = strMBType;

            if ((DefaultFolderType == @"INBOX") || (DefaultFolderType.ToLower().Contains(@"inbox")) || (DefaultFolderType.ToLower().Contains(@"in box")))
            {
                DefaultFolderType = @"Contact";
            }
            else if ((DefaultFolderType == @"[Gmail]/Sent Mail") || (DefaultFolderType == @"Sent Items") ||
                (DefaultFolderType.ToLower().Contains(@"sent items")) || (DefaultFolderType.ToLower().Contains(@"sent mail")))
            {
                DefaultFolderType = @"Contact";
            }
            else if ((DefaultFolderType == "Archive") || (DefaultFolderType == @"[Gmail]/All Mail") ||
                (DefaultFolderType.ToLower().Contains(@"all mail")))
            {
                DefaultFolderType = @"Contact";
            }
            else if ((DefaultFolderType == @"Notes") || (DefaultFolderType == @"Note") || (DefaultFolderType.ToLower().Contains(@"notes")))
            {
                DefaultFolderType = @"Contact";
            }
            else if ((DefaultFolderType == @"IncrediMailContactPST\Contact") || (DefaultFolderType == @"Contact") ||
                (DefaultFolderType.ToLower().Contains(@"contact")) || (DefaultFolderType.ToLower().Contains(@"outbox")))
            {
                DefaultFolderType = @"Contact";
            }
            // The walk always starts at the root, so the path is absolute within the store.
            Aspose.Email.Storage.Pst.FolderInfo folder = pst.RootFolder;

            foreach (string strdir in directories)
            {
                if (pst != null)
                {
                    // A failure on one segment is ignored and the walk continues from the last
                    // folder reached, so the next segment lands one level higher than the path
                    // asks for.
                    try
                    {
                        // Only direct children are compared. The loop does not break, so if two
                        // children share a name, the last one enumerated wins.
                        var count = folder.EnumerateFolders();
                        Boolean bfind = false;
                        foreach (var folder2 in count)
                        {
                            if (folder2.DisplayName == strdir)
                            {
                                bfind = true;
                                folder = folder2;
                            }
                        }
                        // A missing segment is created under the current folder and becomes the
                        // new current folder, so the later segments nest beneath it.
                        if (!bfind)
                        {
                            if (strdir == "Trash Can")
                            {
                                DefaultFolderType = @"Contact";
                            }
                            else if (DefaultFolderType == "")
                            {
                                if (strdir == @"Junk Email")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir == @"Contacts")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir.ToLower() == @"outbox")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir == @"Inbox")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir == @"Sent Items")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir == @"Notes")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else if (strdir == @"Trash")
                                {
                                    DefaultFolderType = @"Contact";
                                }
                                else
                                {
                                    DefaultFolderType = @"Contact";
                                }
                            }
                            folder = folder.AddSubFolder(strdir, @"IPF." + DefaultFolderType);
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // The caller in this file ignores the return value and relies only on the folders now
            // existing.
            return pst.RootFolder.RetrieveFullPath();

        }
        /// <summary>
        /// Uses the same segment walk as CreatePstFolderPath but adds missing folders without a
        /// container class, then records the deepest folder reached in folderInfo. Because it runs
        /// after CreatePstFolderPath, every segment already exists and it only locates the target.
        /// If an exception escapes before the assignment, the previous folderInfo is returned
        /// unchanged.
        /// </summary>
        Aspose.Email.Storage.Pst.FolderInfo CreateTopStructure(string getPath)
        {
            try
            {
                string[] directories = getPath.Split(Path.DirectorySeparatorChar);
                Aspose.Email.Storage.Pst.FolderInfo folder = pst.RootFolder;
                foreach (string strdir in directories)
                {
                    if (pst != null)
                    {
                        try
                        {
                            var count = folder.EnumerateFolders();
                            Boolean bfind = false;
                            foreach (var folder2 in count)
                            {
                                if (folder2.DisplayName == strdir)
                                {
                                    bfind = true;
                                    folder = folder2;
                                }
                            }
                            if (!bfind)
                            {
                                folder = folder.AddSubFolder(strdir);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                folderInfo = folder;
            }
            catch
            {

            }
            return folderInfo;
        }
        /// <summary>
        /// Removes characters that Windows does not allow in file names; for example, A/B:C?
        /// becomes ABC. The explicit slash replacement covers a character that the pattern also
        /// removes.
        /// </summary>
        string processContactName(string s)
        {
            s = s.Replace(@"/", "");
            return System.Text.RegularExpressions.Regex.Replace(s, @"[\\/:\*\?""<>\|]", string.Empty);
        }

        /// <summary>
        /// Concatenates every file in folderPath that matches searchPattern into mergedFilePath,
        /// each followed by a blank line. AppendText adds to an existing merged file rather than
        /// replacing it. The status text is marshalled to the UI thread because the export worker
        /// calls this method.
        /// </summary>
        private void mergeFiles(string searchPattern, string folderPath, string mergedFilePath)
        {

            // The file count is written to the console only, not to the dialog.
            string[] files = Directory.GetFiles(folderPath, searchPattern);
            Console.WriteLine(@"File Count {0}", files.Length);
            using (StreamWriter sw = File.AppendText(mergedFilePath))
            {
                foreach (string file in files)
                {
                    sw.WriteLine(File.ReadAllText(file));
                    sw.WriteLine();
                    if (pbarExportStatus.InvokeRequired)
                    {
                        MethodInvoker MI = delegate
                        {
                            lblExportStatus.Text = "Moving... " + file;
                            lblExportStatus.Refresh();
                        };
                        pbarExportStatus.Invoke(MI);
                    }
                    else
                    {
                        lblExportStatus.Text = "Moving... " + file;
                        lblExportStatus.Refresh();
                    }
                }
            }
        }
        /// <summary>
        /// Maps one row to a MapiContact by checking the name of every column of
        /// IncrediMailContactTable with case-sensitive comparisons; columns with other names are
        /// ignored. Empty values, DBNull values (whose ToString is empty) and a value that is a
        /// single newline are skipped. Column order matters: DisplayName becomes first name plus
        /// last name only if the firstname column comes before the lastname column.
        /// </summary>
        public MapiContact GetMapiContact(DataRow items)
        {
            MapiContact myContact = new MapiContact();
            String lastname = "";
            String firstname = "";
            String middlename = "";
            String surname = "";

            string colName;
            string colValue;
            foreach (DataColumn column in IncrediMailContactTable.Columns)
            {
                colName = column.ColumnName;
                colValue = items[column.ColumnName].ToString();
                // Only a value that is exactly one newline is cleared; newlines inside longer text
                // are kept.
                if (colValue == "\n")
                {
                    colValue = colValue.Replace("\n", "");
                }
                if (!string.IsNullOrEmpty(colValue))
                {
                    if (colName == "notes")
                    {
                        myContact.Body = colValue;
                    }
                    else if (colName == "firstname")
                    {
                        // Sets DisplayName and FileUnder to the first name alone; a later lastname
                        // column widens DisplayName.
                        firstname = colValue;
                        myContact.NameInfo.GivenName = colValue;
                        myContact.NameInfo.DisplayName = colValue;
                        myContact.NameInfo.FileUnder = colValue;
                    }
                    else if (colName == "lastname")
                    {
                        lastname = colValue;
                        // Example: firstname Ann followed by lastname Lee gives DisplayName Ann
                        // Lee. With no first name seen yet, Trim removes the leading space and
                        // leaves Lee.
                        myContact.NameInfo.DisplayName = (firstname + " " + lastname).Trim();
                    }
                    else if (colName == "email01")
                    {
                        try
                        {
                            // Email errors are swallowed, so one bad address does not lose the
                            // rest of the contact. The same text fills both the first email slot
                            // and the default address.
                            myContact.ElectronicAddresses.Email1.DisplayName = colValue;
                            myContact.ElectronicAddresses.Email1.EmailAddress = colValue;
                            myContact.ElectronicAddresses.DefaultEmailAddress.DisplayName = colValue;
                            myContact.ElectronicAddresses.DefaultEmailAddress.EmailAddress = colValue;
                        }
                        catch
                        {

                        }
                    }
                    else if (colName == "businessaddress")
                    {
                        myContact.PhysicalAddresses.WorkAddress.Address = colValue;
                    }
                    else if (colName == "homephone01")
                    {
                        myContact.Telephones.HomeTelephoneNumber = colValue;
                    }
                    else if (colName == "homepage")
                    {
                        myContact.PersonalInfo.PersonalHomePage = colValue;
                    }
                    else if (colName == "MiddleName")
                    {
                        // MiddleName also writes Surname, but the assignment after the loop
                        // replaces Surname with the last name.
                        surname = colValue;
                        myContact.NameInfo.MiddleName = colValue;
                        myContact.NameInfo.Surname = colValue;
                    }
                    else if (colName == "mobilephone01")
                    {
                        myContact.Telephones.MobileTelephoneNumber = colValue;
                    }
                    else if (colName == "businessphone01")
                    {
                        myContact.Telephones.BusinessTelephoneNumber = colValue;
                    }
                }
            }
            // Runs for every row, so a row whose lastname value is empty ends up with an empty
            // Surname.
            myContact.NameInfo.Surname = lastname;
            return myContact;
        }

        /// <summary>
        /// BackgroundWorker body for Start Exporting. It takes one branch chosen by exportOption,
        /// writes the contacts, and then either closes the form or opens the output folder and
        /// resets the status controls. Control access goes through Invoke when on the worker
        /// thread. Invoke waits for the delegate to run, so the counters it captures are read at
        /// their current value.
        /// </summary>
        private void exportContactThread_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IncrediMailContactTable != null)
            {
                if (exportOption == @"SVCF")
                {
                    MapiContact myContact;

                    // The order is required: the store must exist before folders are made, and
                    // CreatePstFolderPath builds the typed folders before CreateTopStructure
                    // locates the deepest one into folderInfo.
                    CreateNewPSTFile(getPSTPath(), DestinationStoreName);
                    CreatePstFolderPath(@"IncrediMailContactPST\Contact", @"Contact");
                    folderInfo = CreateTopStructure(@"IncrediMailContactPST\Contact");
                    // Maximum is the full row count even when the trial limit stops the loop
                    // early, so a capped run leaves the bar only partly filled.
                    if (pbarExportStatus.InvokeRequired)
                    {
                        MethodInvoker MI = delegate
                        {
                            pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                        };
                        pbarExportStatus.Invoke(MI);
                    }
                    else
                        pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                    int currentRecordCount = 0;
                    // The progress value is set before the counter is incremented, so it runs from
                    // 0 to Count-1 and the label shows the zero-based index.
                    foreach (System.Data.DataRow items in IncrediMailContactTable.Rows)
                    {
                        try
                        {
                            myContact = GetMapiContact(items);
                            folderInfo.AddMapiMessageItem(myContact);
                            if (pbarExportStatus.InvokeRequired)
                            {
                                MethodInvoker MI = delegate
                                {
                                    pbarExportStatus.Value = currentRecordCount;
                                    lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                                    lblExportStatus.Refresh();
                                };
                                pbarExportStatus.Invoke(MI);
                            }
                            else
                            {
                                pbarExportStatus.Value = currentRecordCount;
                                lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                                lblExportStatus.Refresh();
                            }
                            // A row that throws is reported and skipped without advancing the
                            // counter, so the ten-row limit counts only rows that were added.
                            currentRecordCount = currentRecordCount + 1;
                            if (SoftwareAs != "Premium")
                            {
                                // Example: a non-Premium table of 25 rows stops after index 9,
                                // leaving ten contacts in the PST.
                                if (currentRecordCount >= 10)
                                {
                                    break;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    // The PST file stays open for the whole loop and is closed only here.
                    PSTDispose();
                }
                else if (exportOption == @"SMCF")
                {
                    MapiContact myContact;
                    try
                    {
                        // Per-contact .msg files go into Multiple_VCF_Contacts under FolderPath,
                        // named by zero-based index: 0.msg, 1.msg and so on.
                        string NPath2 = Path.Combine(FolderPath, @"Multiple_VCF_Contacts");
                        Directory.CreateDirectory(NPath2);
                        int currentRecordCount = 0;
                        if (pbarExportStatus.InvokeRequired)
                        {
                            MethodInvoker MI = delegate
                            {
                                pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                            };
                            pbarExportStatus.Invoke(MI);
                        }
                        else
                            pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                        // Here a single try wraps the whole loop, so the first row that throws
                        // stops the export and the remaining rows are not written.
                        foreach (System.Data.DataRow items in IncrediMailContactTable.Rows)
                        {
                            myContact = GetMapiContact(items);
                            String saveLocPath2 = Path.Combine(NPath2, currentRecordCount.ToString() + @".msg");
                            myContact.Save(saveLocPath2, ContactSaveFormat.MsgUnicode);
                            if (pbarExportStatus.InvokeRequired)
                            {
                                MethodInvoker MI = delegate
                                {
                                    pbarExportStatus.Value = currentRecordCount;
                                    lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                                    lblExportStatus.Refresh();
                                };
                                pbarExportStatus.Invoke(MI);
                            }
                            else
                            {
                                pbarExportStatus.Value = currentRecordCount;
                                lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                                lblExportStatus.Refresh();
                            }
                            currentRecordCount = currentRecordCount + 1;
                            if (SoftwareAs != "Premium")
                            {
                                if (currentRecordCount >= 10)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // currentCount and currentRecordCount advance together, so they always hold
                    // the same value.
                    int currentCount = 0;
                    int currentRecordCount = 0;
                    string contactFilePath = "";
                    string saveLocPath2 = "";

                    MapiContact myContact;

                    // With the merge option, contacts are staged in tempPath\CTemp. Existing files
                    // there are deleted first, so leftovers from another run are not merged in,
                    // and errors from those deletes are ignored.
                    if (cbSaveAsVCards.Checked)
                    {
                        saveLocPath2 = Path.Combine(tempPath, @"CTemp");
                        if (Directory.Exists(saveLocPath2))
                        {
                            try
                            {
                                System.IO.DirectoryInfo di = new DirectoryInfo(saveLocPath2);

                                foreach (FileInfo file in di.GetFiles())
                                {
                                    file.Delete();
                                }
                            }
                            catch
                            {

                            }
                        }
                        // CreateDirectory leaves an existing directory in place, so this covers
                        // both a new and an emptied folder.
                        Directory.CreateDirectory(saveLocPath2);
                    }
                    try
                    {
                        string NPath2 = Path.Combine(FolderPath, @"Multiple_VCF_Contacts");
                        // The per-contact output folder is created only when files are written
                        // straight under FolderPath.
                        if (!cbSaveAsVCards.Checked)
                        {
                            Directory.CreateDirectory(NPath2);

                        }
                        currentRecordCount = 0;
                        if (pbarExportStatus.InvokeRequired)
                        {
                            MethodInvoker MI = delegate
                            {
                                pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                            };
                            pbarExportStatus.Invoke(MI);
                        }
                        else
                            pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                        foreach (System.Data.DataRow items in IncrediMailContactTable.Rows)
                        {
                            myContact = GetMapiContact(items);
                            if (cbSaveAsVCards.Checked)
                            {
                                saveLocPath2 = Path.Combine(tempPath, @"CTemp");
                                // The staged name joins both counters: the contact at index 3
                                // becomes 33.vcf and the one at index 12 becomes 1212.vcf, so
                                // names stay distinct within a run.
                                contactFilePath = Path.Combine(saveLocPath2, currentCount.ToString() + currentRecordCount.ToString() + @".vcf");
                            }
                            else
                            {
                                // Direct output uses the plain index: 0.vcf, 1.vcf and so on.
                                contactFilePath = Path.Combine(NPath2, currentRecordCount.ToString() + @".vcf");
                            }
                            myContact.Save(contactFilePath, ContactSaveFormat.VCard);
                            if (pbarExportStatus.InvokeRequired)
                            {
                                MethodInvoker MI = delegate
                                {
                                    pbarExportStatus.Value = currentRecordCount;
                                    lblExportStatus.Text = "Exporting Contacts " + currentCount.ToString();
                                    lblExportStatus.Refresh();
                                };
                                pbarExportStatus.Invoke(MI);
                            }
                            else
                            {
                                pbarExportStatus.Value = currentRecordCount;
                                lblExportStatus.Text = "Exporting Contacts " + currentCount.ToString();
                                lblExportStatus.Refresh();
                            }
                            currentCount = currentCount + 1;
                            currentRecordCount = currentRecordCount + 1;
                            if (SoftwareAs != "Premium")
                            {
                                if (currentRecordCount >= 10)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                    // The merge also runs after an exception has stopped the loop, and combines
                    // whatever was staged into IncrediMail_Contacts.vcf under FolderPath.
                    if (cbSaveAsVCards.Checked)
                    {
                        mergeFiles(@"*.vcf", saveLocPath2, Path.Combine(FolderPath, @"IncrediMail_Contacts.vcf"));
                    }
                }
            }
            // Reached after every branch, and also when IncrediMailContactTable is null.
            if (isSaveLoc)
            {
                if (pbarExportStatus.InvokeRequired)
                {
                    MethodInvoker MI = delegate
                    {
                        this.Close();
                    };
                    pbarExportStatus.Invoke(MI);
                }
                else
                    this.Close();
            }

            else
            {
                if (pbarExportStatus.InvokeRequired)
                {
                    MethodInvoker MI = delegate
                    {
                        // Hands the output directory to the shell, then resets the progress bar,
                        // the button caption and the status label for the next run.
                        System.Diagnostics.Process.Start(FolderPath);
                        pbarExportStatus.Value = 0;
                        btnStartExporting.Text = "&Start Exporting";
                        lblExportStatus.Text = "Export Status";
                    };
                    pbarExportStatus.Invoke(MI);
                }
                else
                {
                    System.Diagnostics.Process.Start(FolderPath);
                    pbarExportStatus.Value = 0;
                    btnStartExporting.Text = "&Start Exporting";
                    lblExportStatus.Text = "Export Status";
                }
            }
        }

        #endregion

        /// <summary>
        /// Wired from the designer; it does nothing.
        /// </summary>
        private void grpIfPST_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired from the designer; it does nothing.
        /// </summary>
        private void tblDataFields_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Checking either Exchange option enables the credential group and disables Start
        /// Exporting and Browse, which leaves Create PST File as the only way to run. Single VCF
        /// selects EWS mode and keeps the server and version inputs disabled. Otherwise those
        /// inputs are enabled; when a file export is chosen instead, the whole group is disabled
        /// anyway.
        /// </summary>
        private void rdSingleVCF_CheckedChanged(object sender, EventArgs e)
        {
            if (rdSingleVCF.Checked || rdMultipleVCF.Checked)
            {
                grpIfPST.Enabled = true;
                btnStartExporting.Enabled = false;
                btnBrowse.Enabled = false;

            }
            else
            {
                grpIfPST.Enabled = false;
                btnStartExporting.Enabled = true;
                btnBrowse.Enabled = true;
            }
            if (rdSingleVCF.Checked)
            {
                lblServer.Enabled = false;
                txtServer.Enabled = false;
                lblIfIMAPFolder.Enabled = false;
                cbExchangeVersion.Enabled = false;
                ewsMode = @"EWS";
            }
            else
            {
                lblServer.Enabled = true;
                txtServer.Enabled = true;
                lblIfIMAPFolder.Enabled = true;
                cbExchangeVersion.Enabled = true;
            }

        }

        /// <summary>
        /// Counterpart of the single-VCF handler. It sets MBX mode and enables the server and
        /// Exchange version inputs, which setEWSService needs to build the endpoint.
        /// </summary>
        private void rdMultipleVCF_CheckedChanged(object sender, EventArgs e)
        {
            if (rdSingleVCF.Checked || rdMultipleVCF.Checked)
            {
                grpIfPST.Enabled = true;
                btnStartExporting.Enabled = false;
                btnBrowse.Enabled = false;

            }
            else
            {
                grpIfPST.Enabled = false;
                btnStartExporting.Enabled = true;
                btnBrowse.Enabled = true;
            }
            if (rdMultipleVCF.Checked)
            {
                lblServer.Enabled = true;
                txtServer.Enabled = true;
                lblIfIMAPFolder.Enabled = true;
                cbExchangeVersion.Enabled = true;
                ewsMode = @"MBX";
            }
            else
            {
                lblServer.Enabled = false;
                txtServer.Enabled = false;
                lblIfIMAPFolder.Enabled = false;
                cbExchangeVersion.Enabled = false;
            }
        }

        /// <summary>
        /// Accepts text only if MailAddress can parse it and the parsed Address equals the input
        /// exactly. Text that carries a display name parses but gives a shorter Address, so it is
        /// rejected. Null or malformed input returns false through the catch.
        /// </summary>
        private bool IsValidMailAddress(string email)
        {
            try
            {
                System.Net.Mail.MailAddress a = new System.Net.Mail.MailAddress(email);
                return a.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Finds or creates each segment of FolderPath2 under the mailbox's message folder root and
        /// returns the deepest folder. Every branch of the type chain sets Contact, so new folders
        /// get class IPF.Contact. Any error is shown in a message box and null is returned; a null
        /// result leaves destFolderEWS null, so no contacts are sent.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Folder CreateEwsFolderPath(string FolderPath2, string mbFolderType)
        {
            try
            {
                string[] directories = FolderPath2.Split(Path.DirectorySeparatorChar);

                if ((mbFolderType == "Inbox") || (mbFolderType == "INBOX"))
                {
                    mbFolderType = "Contact";
                }
                else if ((mbFolderType == "Sent Mail") || (mbFolderType == "Sent Items"))
                {
                    mbFolderType = "Contact";
                }
                else if ((mbFolderType == "Archive") || (mbFolderType == "All Mail"))
                {
                    mbFolderType = "Contact";
                }
                else if ((mbFolderType == @"Notes") || (mbFolderType == @"Note"))
                {
                    mbFolderType = "Contact";
                }
                else if ((mbFolderType == @"IncrediMailContactPST\Contact") || (mbFolderType == "Contact"))
                {
                    mbFolderType = "Contact";
                }
                else
                {
                    mbFolderType = "Contact";
                }
                // Binding the root is one server call. Each segment then costs one FindFolders
                // call, plus a Save when the segment has to be created.
                var parentFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot);
                foreach (string dir in directories)
                {
                    // Empty segments, such as those from a doubled separator, are skipped here.
                    if (!string.IsNullOrEmpty(dir) && service != null)
                    {
                        try
                        {
                            // A view size of Int32.MaxValue asks for all direct children in one
                            // page. As in the PST walk, a later match overrides an earlier one.
                            var folder2 = service.FindFolders(parentFolder.Id, new Microsoft.Exchange.WebServices.Data.FolderView(Int32.MaxValue));
                            Boolean bfind = false;
                            foreach (var folder3 in folder2)
                            {
                                if (folder3.DisplayName == dir)
                                {
                                    bfind = true;
                                    parentFolder = folder3;
                                }
                            }
                            if (!bfind)
                            {
                                if (mbFolderType == "")
                                {
                                    if (dir == "Junk Email")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else if (dir == "Contacts")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else if (dir == "Inbox")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else if (dir == "Sent Items")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else if (dir == "Notes")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else if (dir == "Trash")
                                    {
                                        mbFolderType = "Contact";
                                    }
                                    else
                                    {
                                        mbFolderType = "Contact";
                                    }
                                }
                                // The new folder becomes the parent for the next segment, so the
                                // rest of the path is created beneath it.
                                Microsoft.Exchange.WebServices.Data.Folder folder = new Microsoft.Exchange.WebServices.Data.Folder(service);
                                folder.DisplayName = dir;
                                folder.FolderClass = "IPF." + mbFolderType;
                                folder.Save(parentFolder.Id);
                                parentFolder = folder;
                            }
                        }
                        catch (Exception)
                        {
                            // Rethrowing passes the error to the outer catch, which ends the walk
                            // for every later segment.
                            throw;
                        }
                    }
                }
                return parentFolder;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Falls back to binding the mailbox Inbox if resolving the path throws.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Folder GetEwsFolder(string FolderPath2, string mbFolderType)
        {
            try
            {
                return CreateEwsFolderPath(FolderPath2, mbFolderType);
            }
            catch (Exception)
            {
                return Microsoft.Exchange.WebServices.Data.Folder.Bind(service, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Inbox);
            }
        }
        /// <summary>
        /// Copies a MapiContact's fields into a new EWS Contact and saves it to folderId using the
        /// shared static service. Fields are set in separate try blocks, so an exception in one
        /// group drops the rest of that group while the other groups still apply. Only non-empty
        /// source values are copied. A save failure reaches the outer catch and is shown, so one
        /// failed contact does not stop the caller's loop.
        /// </summary>
        private static void createContactItem(Microsoft.Exchange.WebServices.Data.FolderId folderId, MapiContact myContact)
        {
            try
            {
                Microsoft.Exchange.WebServices.Data.Contact contactItem = new Microsoft.Exchange.WebServices.Data.Contact(service);
                Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry CompanyAddrEntry = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry HomeAddrEntry = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry OtherAddrEntry = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                Microsoft.Exchange.WebServices.Data.EmailAddress Email1Entry = new Microsoft.Exchange.WebServices.Data.EmailAddress();
                Microsoft.Exchange.WebServices.Data.EmailAddress Email2Entry = new Microsoft.Exchange.WebServices.Data.EmailAddress();
                Microsoft.Exchange.WebServices.Data.EmailAddress Email3Entry = new Microsoft.Exchange.WebServices.Data.EmailAddress();

                string displayName = myContact.NameInfo.DisplayName;

                if (!string.IsNullOrEmpty(displayName))
                {
                    try
                    {
                        contactItem.DisplayName = displayName;
                    }
                    catch
                    {

                    }

                }

                try
                {
                    contactItem.GivenName = myContact.NameInfo.GivenName;
                    contactItem.MiddleName = myContact.NameInfo.MiddleName;
                    contactItem.Surname = myContact.NameInfo.Surname;
                    // File-as is always set to the surname-then-given-name mapping, whatever the
                    // source contact holds.
                    contactItem.FileAsMapping = Microsoft.Exchange.WebServices.Data.FileAsMapping.SurnameCommaGivenName;
                }
                catch
                { }

                try
                {
                    string companyName = myContact.ProfessionalInfo.CompanyName;

                    if (!string.IsNullOrEmpty(companyName))
                    {
                        contactItem.CompanyName = companyName;
                    }

                    string departmentName = myContact.ProfessionalInfo.DepartmentName;

                    if (!string.IsNullOrEmpty(departmentName))
                    {
                        contactItem.Department = departmentName;
                    }

                    string manager = myContact.ProfessionalInfo.ManagerName;

                    if (!string.IsNullOrEmpty(manager))
                    {
                        contactItem.Manager = manager;
                    }

                    string officeLocation = myContact.ProfessionalInfo.OfficeLocation;

                    if (!string.IsNullOrEmpty(officeLocation))
                    {
                        contactItem.OfficeLocation = officeLocation;
                    }

                    string profession = myContact.ProfessionalInfo.Profession;

                    if (!string.IsNullOrEmpty(profession))
                    {
                        contactItem.Profession = profession;
                    }

                    string jobTitle = myContact.ProfessionalInfo.Title;

                    if (!string.IsNullOrEmpty(jobTitle))
                    {
                        contactItem.JobTitle = jobTitle;
                    }

                    string assistant = myContact.ProfessionalInfo.Assistant;

                    if (!string.IsNullOrEmpty(assistant))
                    {
                        contactItem.AssistantName = assistant;
                    }

                    string businessHomePage = myContact.PersonalInfo.BusinessHomePage;

                    if (!string.IsNullOrEmpty(businessHomePage))
                    {
                        contactItem.BusinessHomePage = businessHomePage;
                    }

                    string spouseName = myContact.PersonalInfo.SpouseName;

                    if (!string.IsNullOrEmpty(spouseName))
                    {
                        contactItem.SpouseName = spouseName;
                    }


                    // For each address, Street is first taken from the combined Address text and
                    // is then replaced by the separate Street value if that is present.
                    string myContactHomeAddress = myContact.PhysicalAddresses.HomeAddress.Address;

                    if (!string.IsNullOrEmpty(myContactHomeAddress))
                    {
                        HomeAddrEntry.Street = myContactHomeAddress;
                    }

                    string myContactHomeCity = myContact.PhysicalAddresses.HomeAddress.City;

                    if (!string.IsNullOrEmpty(myContactHomeCity))
                    {
                        HomeAddrEntry.City = myContactHomeCity;
                    }

                    string myContactHomeCountry = myContact.PhysicalAddresses.HomeAddress.Country;

                    if (!string.IsNullOrEmpty(myContactHomeCountry))
                    {
                        HomeAddrEntry.CountryOrRegion = myContactHomeCountry;
                    }

                    string myContactHomeCountryCode = myContact.PhysicalAddresses.HomeAddress.CountryCode;

                    if (!string.IsNullOrEmpty(myContactHomeCountryCode))
                    {
                        HomeAddrEntry.CountryOrRegion = HomeAddrEntry.CountryOrRegion + myContactHomeCountryCode;
                    }

                    string myContactHomePostalCode = myContact.PhysicalAddresses.HomeAddress.PostalCode;

                    if (!string.IsNullOrEmpty(myContactHomePostalCode))
                    {
                        HomeAddrEntry.PostalCode = myContactHomePostalCode;
                    }

                    string myContactHomeStateOrProcince = myContact.PhysicalAddresses.HomeAddress.StateOrProvince;

                    if (!string.IsNullOrEmpty(myContactHomeStateOrProcince))
                    {
                        HomeAddrEntry.State = myContactHomeStateOrProcince;
                    }

                    string myContactHomeStreet = myContact.PhysicalAddresses.HomeAddress.Street;

                    if (!string.IsNullOrEmpty(myContactHomeStreet))
                    {
                        HomeAddrEntry.Street = myContactHomeStreet;
                    }

                    string myContactWorkAddress = myContact.PhysicalAddresses.WorkAddress.Address;

                    if (!string.IsNullOrEmpty(myContactWorkAddress))
                    {
                        CompanyAddrEntry.Street = myContactWorkAddress;
                    }

                    string myContactWorkCity = myContact.PhysicalAddresses.WorkAddress.City;

                    if (!string.IsNullOrEmpty(myContactWorkCity))
                    {
                        CompanyAddrEntry.City = myContactWorkCity;
                    }

                    string myContactWorkCountry = myContact.PhysicalAddresses.WorkAddress.Country;

                    if (!string.IsNullOrEmpty(myContactWorkCountry))
                    {
                        CompanyAddrEntry.CountryOrRegion = myContactWorkCountry;
                    }

                    string myContactWorkPostalCode = myContact.PhysicalAddresses.WorkAddress.PostalCode;

                    if (!string.IsNullOrEmpty(myContactWorkPostalCode))
                    {
                        CompanyAddrEntry.PostalCode = myContactWorkPostalCode;
                    }

                    string myContactWorkStateOrProcince = myContact.PhysicalAddresses.WorkAddress.StateOrProvince;

                    if (!string.IsNullOrEmpty(myContactWorkStateOrProcince))
                    {
                        CompanyAddrEntry.State = myContactWorkStateOrProcince;
                    }

                    string myContactWorkStreet = myContact.PhysicalAddresses.WorkAddress.Street;

                    if (!string.IsNullOrEmpty(myContactWorkStreet))
                    {
                        CompanyAddrEntry.Street = myContactWorkStreet;
                    }

                    string myContactOtherAddress = myContact.PhysicalAddresses.OtherAddress.Address;

                    if (!string.IsNullOrEmpty(myContactOtherAddress))
                    {
                        OtherAddrEntry.Street = myContactOtherAddress;
                    }

                    string myContactOtherCity = myContact.PhysicalAddresses.OtherAddress.City;

                    if (!string.IsNullOrEmpty(myContactOtherCity))
                    {
                        OtherAddrEntry.City = myContactOtherCity;
                    }

                    string myContactOtherCountry = myContact.PhysicalAddresses.OtherAddress.Country;

                    if (!string.IsNullOrEmpty(myContactOtherCountry))
                    {
                        OtherAddrEntry.CountryOrRegion = myContactOtherCountry;
                    }

                    string myContactOtherPostalCode = myContact.PhysicalAddresses.OtherAddress.PostalCode;

                    if (!string.IsNullOrEmpty(myContactOtherPostalCode))
                    {
                        OtherAddrEntry.PostalCode = myContactOtherPostalCode;
                    }

                    string myContactOtherStateOrProcince = myContact.PhysicalAddresses.OtherAddress.StateOrProvince;

                    if (!string.IsNullOrEmpty(myContactOtherStateOrProcince))
                    {
                        OtherAddrEntry.State = myContactOtherStateOrProcince;
                    }

                    string myContactOtherStreet = myContact.PhysicalAddresses.OtherAddress.Street;

                    if (!string.IsNullOrEmpty(myContactOtherStreet))
                    {
                        OtherAddrEntry.Street = myContactOtherStreet;
                    }

                    // All three address entries are assigned, even when nothing was copied into
                    // them.
                    contactItem.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home] = HomeAddrEntry;
                    contactItem.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business] = CompanyAddrEntry;
                    contactItem.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other] = OtherAddrEntry;
                }
                catch
                { }
                try
                {
                    // An email slot is filled only if its display name or its address was
                    // non-empty, which the bEmail flags track.
                    bool bEmail1 = false;
                    string Email1DisplayName = myContact.ElectronicAddresses.Email1.DisplayName;

                    if (!string.IsNullOrEmpty(Email1DisplayName))
                    {
                        Email1Entry.Name = Email1DisplayName;

                        bEmail1 = true;
                    }

                    string Email1Address = myContact.ElectronicAddresses.Email1.EmailAddress;

                    if (!string.IsNullOrEmpty(Email1Address))
                    {
                        Email1Entry.Address = Email1Address;

                        bEmail1 = true;
                    }

                    bool bEmail2 = false;
                    string Email2DisplayName = myContact.ElectronicAddresses.Email2.DisplayName;

                    if (!string.IsNullOrEmpty(Email2DisplayName))
                    {
                        Email2Entry.Name = Email2DisplayName;

                        bEmail2 = true;
                    }

                    string Email2Address = myContact.ElectronicAddresses.Email2.EmailAddress;

                    if (!string.IsNullOrEmpty(Email2Address))
                    {
                        Email2Entry.Address = Email2Address;

                        bEmail2 = true;
                    }

                    bool bEmail3 = false;
                    string Email3DisplayName = myContact.ElectronicAddresses.Email3.DisplayName;

                    if (!string.IsNullOrEmpty(Email3DisplayName))
                    {
                        Email3Entry.Name = Email3DisplayName;

                        bEmail3 = true;
                    }

                    string Email3Address = myContact.ElectronicAddresses.Email3.EmailAddress;

                    if (!string.IsNullOrEmpty(Email3Address))
                    {
                        Email3Entry.Address = Email3Address;

                        bEmail3 = true;
                    }

                    if (bEmail1)
                    {
                        contactItem.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1] = Email1Entry;
                    }

                    if (bEmail2)
                    {
                        contactItem.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2] = Email2Entry;
                    }

                    if (bEmail3)
                    {
                        contactItem.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3] = Email3Entry;
                    }

                }
                catch
                { }

                try
                {
                    // Phones, faxes, initials, nickname and body share one try block, so an
                    // exception on any of them skips the ones after it.
                    string telephone1 = myContact.Telephones.AssistantTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone1))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.AssistantPhone] = telephone1;
                    }

                    string telephone2 = myContact.Telephones.Business2TelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone2))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone2] = telephone2;
                    }

                    string telephone3 = myContact.Telephones.BusinessTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone3))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone] = telephone3;
                    }

                    string telephone4 = myContact.Telephones.CallbackTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone4))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.Callback] = telephone4;
                    }

                    string telephone5 = myContact.ElectronicAddresses.HomeFax.FaxNumber;

                    if (!string.IsNullOrEmpty(telephone5))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomeFax] = telephone5;
                    }

                    string telephone6 = myContact.ElectronicAddresses.BusinessFax.FaxNumber;

                    if (!string.IsNullOrEmpty(telephone6))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessFax] = telephone6;
                    }

                    string telephone7 = myContact.Telephones.CarTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone7))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.CarPhone] = telephone7;
                    }

                    string telephone8 = myContact.Telephones.CompanyMainTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone8))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.CompanyMainPhone] = telephone8;
                    }

                    string telephone9 = myContact.Telephones.Home2TelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone9))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone2] = telephone9;
                    }

                    string telephone10 = myContact.Telephones.HomeTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone10))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone] = telephone10;
                    }

                    string telephone11 = myContact.Telephones.IsdnNumber;

                    if (!string.IsNullOrEmpty(telephone11))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.Isdn] = telephone11;
                    }

                    string telephone12 = myContact.Telephones.MobileTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone12))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone] = telephone12;
                    }

                    string telephone13 = myContact.Telephones.OtherTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone13))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.OtherTelephone] = telephone13;
                    }

                    string telephone14 = myContact.Telephones.PagerTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone14))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.Pager] = telephone14;
                    }

                    string telephone15 = myContact.Telephones.PrimaryTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone15))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.PrimaryPhone] = telephone15;
                    }

                    string telephone16 = myContact.Telephones.RadioTelephoneNumber;

                    if (!string.IsNullOrEmpty(telephone16))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.RadioPhone] = telephone16;
                    }

                    string telephone17 = myContact.Telephones.TelexNumber;

                    if (!string.IsNullOrEmpty(telephone17))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.Telex] = telephone17;
                    }

                    string telephone18 = myContact.Telephones.TtyTddPhoneNumber;

                    if (!string.IsNullOrEmpty(telephone18))
                    {
                        contactItem.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.TtyTddPhone] = telephone18;
                    }

                    string initials = myContact.NameInfo.Initials;

                    if (!string.IsNullOrEmpty(initials))
                    {
                        contactItem.Initials = initials;
                    }

                    string nickname = myContact.NameInfo.Nickname;

                    if (!string.IsNullOrEmpty(nickname))
                    {
                        contactItem.NickName = nickname;
                    }

                    string body = myContact.Body;

                    if (!string.IsNullOrEmpty(body))
                    {
                        contactItem.Body = body;
                    }
                }
                catch
                { }

                try
                {
                    // Save creates the item on the server in folderId; its failure is rethrown to
                    // the outer handler.
                    contactItem.Save(folderId);
                }
                catch (Exception)
                {
                    throw;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends one contact to destFolderEWS when that folder is set and the message class is
        /// IPM.Contact or MBX. Otherwise, or on any exception, the contact is skipped without
        /// notice.
        /// </summary>
        private void exportContactToEws(string messageClass, MapiContact myContact)
        {
            try
            {
                if (destFolderEWS != null)
                {
                    try
                    {
                        if (messageClass == @"IPM.Contact" || messageClass == @"MBX")
                        {
                            createContactItem(destFolderEWS.Id, myContact);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// BackgroundWorker body for Create PST File; it is started only after a successful
        /// credential check. It resolves the target folder once, then converts and uploads each row
        /// in order, reporting progress through Invoke. One try wraps the loop, so an exception
        /// outside createContactItem's own handling stops the remaining rows.
        /// </summary>
        private void exportToExchangeThread_DoWork(object sender, DoWorkEventArgs e)
        {
            MapiContact myContact;
            int currentRecordCount = 0;
            try
            {
                // Uses the same IncrediMailContactPST\Contact path as the PST export and creates
                // it under the mailbox root if it is absent.
                destFolderEWS = GetEwsFolder(@"IncrediMailContactPST\Contact", @"Contact");
                if (pbarExportStatus.InvokeRequired)
                {
                    MethodInvoker MI = delegate
                    {
                        pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                    };
                    pbarExportStatus.Invoke(MI);
                }
                else
                    pbarExportStatus.Maximum = IncrediMailContactTable.Rows.Count;
                foreach (System.Data.DataRow items in IncrediMailContactTable.Rows)
                {
                    myContact = GetMapiContact(items);
                    // The contact's own MessageClass is passed as the filter that
                    // exportContactToEws checks.
                    exportContactToEws(myContact.MessageClass, myContact);
                    if (pbarExportStatus.InvokeRequired)
                    {
                        MethodInvoker MI = delegate
                        {
                            pbarExportStatus.Value = currentRecordCount;
                            lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                            lblExportStatus.Refresh();
                        };
                        pbarExportStatus.Invoke(MI);
                    }
                    else
                    {
                        pbarExportStatus.Value = currentRecordCount;
                        lblExportStatus.Text = "Exporting Contacts " + currentRecordCount.ToString();
                        lblExportStatus.Refresh();
                    }
                    currentRecordCount = currentRecordCount + 1;
                    if (SoftwareAs != "Premium")
                    {
                        // As in the file export, non-Premium runs stop once ten rows have been
                        // processed.
                        if (currentRecordCount >= 10)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // This reset runs whether the loop finished, hit the row limit or failed, and it also
            // re-enables Start Exporting.
            if (pbarExportStatus.InvokeRequired)
            {
                MethodInvoker MI = delegate
                {
                    pbarExportStatus.Value = 0;
                    btnStartExporting.Enabled = true;
                    btnStartExporting.Text = "&Start Exporting";
                    lblExportStatus.Text = "Export Status";
                };
                pbarExportStatus.Invoke(MI);
            }
            else
            {
                pbarExportStatus.Value = 0;
                btnStartExporting.Enabled = true;
                btnStartExporting.Text = "&Start Exporting";
                lblExportStatus.Text = "Export Status";
            }
        }

        /// <summary>
        /// Thread entry started by connectEWS. It clears the shared service and rebuilds it from
        /// the fields connectEWS copied, leaving the outcome in bStatus.
        /// </summary>
        private void configureEWS()
        {
            try
            {
                // Clearing the service first means a mode that builds nothing leaves service null
                // instead of keeping the previous connection.
                service = null;
                bStatus = setEWSService(ewsUser, ewsPass, ewsServer);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Builds the ExchangeService for the current ewsMode and proves the credentials by listing
        /// folders under the message folder root; success sets bStatus to true. EWS mode reads its
        /// endpoint from the EwsUrl application setting. MBX mode builds the endpoint from the
        /// server text and uses getExchangeVersion. With any other mode nothing is built and false
        /// is returned.
        /// </summary>
        private bool setEWSService(string username, string password, string server)
        {
            bStatus = false;
            try
            {
                if (ewsMode == "EWS")
                {
                    service = new ExchangeService();
                    service.Credentials = new WebCredentials(username, password);
                    // If the EwsUrl setting is missing, new Uri throws, and the outer catch turns
                    // that into false.
                    service.Url = new Uri(System.Configuration.ConfigurationManager.AppSettings["EwsUrl"]);
                    new Microsoft.Exchange.WebServices.Data.Mailbox(username);
                    try
                    {
                        var FolderView2 = new Microsoft.Exchange.WebServices.Data.FolderView(Int32.MaxValue);
                        // FindFolders is the first call that reaches the server, so its failure
                        // for any reason marks the check as failed; the message box is raised from
                        // this worker thread.
                        service.FindFolders(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot, FolderView2);
                        bStatus = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        bStatus = false;
                    }
                }
                if (ewsMode == "MBX")
                {
                    ExchangeVersion exchangeVersion = getExchangeVersion(ewsVersion);
                    service = new ExchangeService(exchangeVersion);
                    // Turns off default Windows credentials so the supplied WebCredentials are
                    // used instead.
                    service.UseDefaultCredentials = false;
                    service.Credentials = new WebCredentials(username, password);
                    service.Url = new Uri("https://" + server + @"/EWS/Exchange.asmx");
                    new Microsoft.Exchange.WebServices.Data.Mailbox(username);
                    try
                    {
                        var FolderView2 = new Microsoft.Exchange.WebServices.Data.FolderView(Int32.MaxValue);
                        service.FindFolders(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot, FolderView2);
                        bStatus = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        bStatus = false;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                bStatus = false;
            }
            return bStatus;
        }
        /// <summary>
        /// Maps the combo text to an ExchangeVersion by exact match. Anything else, including empty
        /// text when no version was picked, gives Exchange2010_SP1. EWS mode never calls this and
        /// uses the parameterless ExchangeService constructor instead.
        /// </summary>
        private static ExchangeVersion getExchangeVersion(string ewsVersion)
        {
            ExchangeVersion exchangeVersion = ExchangeVersion.Exchange2007_SP1;
            if (ewsVersion == "Exchange2007_SP1")
            {
                exchangeVersion = ExchangeVersion.Exchange2007_SP1;
            }
            else if (ewsVersion == "Exchange2010")
            {
                exchangeVersion = ExchangeVersion.Exchange2010;
            }
            else if (ewsVersion == "Exchange2010_SP1")
            {
                exchangeVersion = ExchangeVersion.Exchange2010_SP1;
            }
            else if (ewsVersion == "Exchange2010_SP2")
            {
                exchangeVersion = ExchangeVersion.Exchange2010_SP2;
            }
            else if (ewsVersion == "Exchange2013")
            {
                exchangeVersion = ExchangeVersion.Exchange2013;
            }
            else if (ewsVersion == "Exchange2013_SP1")
            {
                exchangeVersion = ExchangeVersion.Exchange2013_SP1;
            }
            else
            {
                exchangeVersion = ExchangeVersion.Exchange2010_SP1;
            }

            return exchangeVersion;
        }

        /// <summary>
        /// Copies the inputs into fields, runs configureEWS on a new thread and waits for it while
        /// pumping window messages every 100 ms, so the dialog keeps repainting. It returns only
        /// after the thread has ended, which is why the caller can read bStatus straight
        /// afterwards.
        /// </summary>
        private void connectEWS(string user, string password, string exchVersion, string server)
        {
            ewsUser = user;
            ewsPass = password;
            ewsVersion = exchVersion;
            ewsServer = server;
            bStatus = false;
            error = "";
            Thread thrEWS;
            thrEWS = new Thread(new ThreadStart(configureEWS));
            thrEWS.Start();
            // DoEvents keeps processing window messages during the wait, so other handlers of this
            // form can run before connectEWS returns.
            while (thrEWS.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Validates the inputs for the current ewsMode, checks the credentials synchronously
        /// through connectEWS and, on success, locks the output location group and starts the
        /// Exchange upload worker. EWS mode requires a well-formed email and a password. MBX mode
        /// requires server, Exchange version, user and password, but does not check the user as an
        /// email. On failure the status label goes back to its starting text and a message is
        /// shown.
        /// </summary>
        private void btnCreatePSTFile_Click(object sender, EventArgs e)
        {
            if (ewsMode == "EWS")
            {
                if (string.IsNullOrEmpty(txtEmailID.Text))
                {
                    MessageBox.Show("Please enter email Id", Product.pd_title);
                    txtEmailID.Focus();
                    return;
                }
                else if (string.IsNullOrEmpty(txtAppPass.Text))
                {
                    MessageBox.Show("Please enter app password, use App password generator only.", Product.pd_title);
                    txtAppPass.Focus();
                    return;
                }
                else
                {
                    // Whitespace or a display name in the email box fails here before any
                    // connection is attempted.
                    if (!IsValidMailAddress(txtEmailID.Text))
                    {
                        MessageBox.Show("Please enter valid email Id", Product.pd_title);
                        txtEmailID.Focus();
                        return;
                    }
                    lblCredentialStatus.Visible = true;
                    lblCredentialStatus.Text = "Checking Credentials...";
                    connectEWS(txtEmailID.Text, txtAppPass.Text, cbExchangeVersion.Text, "");
                    if (bStatus)
                    {
                        lblCredentialStatus.Text = "Credentials are ok";
                        // Locking the output group keeps Browse and the path box from changing
                        // while the worker runs; the Exchange export does not use FolderPath.
                        grpOutLoc.Enabled = false;
                        try
                        {
                            System.ComponentModel.BackgroundWorker exportThread = new System.ComponentModel.BackgroundWorker();
                            exportThread.DoWork += new DoWorkEventHandler(exportToExchangeThread_DoWork);
                            // The button is disabled while the worker runs and re-enabled when it
                            // completes, so a second upload cannot start alongside the first.
                            exportThread.RunWorkerCompleted += delegate { btnCreatePSTFile.Enabled = true; };
                            btnCreatePSTFile.Enabled = false;
                            exportThread.RunWorkerAsync();
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    else
                    {
                        lblCredentialStatus.Text = "for gmail.com";
                        MessageBox.Show("Unable to connect due to following reason:" + error + @", please go to FAQ section and try again.", Product.pd_title);
                    }
                }
            }
            else
            {
                // The MBX checks run in order and stop at the first empty field, moving focus to
                // it.
                if (string.IsNullOrEmpty(txtServer.Text))
                {
                    MessageBox.Show(this, "Please enter folder path", "Required Field", MessageBoxButtons.OK);
                    txtServer.Focus();
                    return;
                }
                else if (string.IsNullOrEmpty(cbExchangeVersion.Text))
                {
                    MessageBox.Show("Please choose export folder type", Product.pd_title);
                    cbExchangeVersion.Focus();
                    return;
                }
                else if (string.IsNullOrEmpty(txtEmailID.Text))
                {
                    MessageBox.Show("Please enter user credentials", Product.pd_title);
                    txtEmailID.Focus();
                    return;
                }
                else if (string.IsNullOrEmpty(txtAppPass.Text))
                {
                    MessageBox.Show("Please enter password", Product.pd_title);
                    txtAppPass.Focus();
                    return;
                }
                else
                {
                    lblCredentialStatus.Text = "Checking Credentials...";
                    // Unlike the EWS path, the server text is passed on here, because MBX builds
                    // its endpoint from it.
                    connectEWS(txtEmailID.Text, txtAppPass.Text, cbExchangeVersion.Text, txtServer.Text);
                    if (bStatus)
                    {
                        lblCredentialStatus.Text = "Credentials are ok";
                        grpOutLoc.Enabled = false;
                        try
                        {
                            System.ComponentModel.BackgroundWorker exportThread = new System.ComponentModel.BackgroundWorker();
                            exportThread.DoWork += new DoWorkEventHandler(exportToExchangeThread_DoWork);
                            exportThread.RunWorkerCompleted += delegate { btnCreatePSTFile.Enabled = true; };
                            btnCreatePSTFile.Enabled = false;
                            exportThread.RunWorkerAsync();
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                    else
                    {
                        lblCredentialStatus.Text = "for gmail.com";
                        MessageBox.Show("Unable to connect due to following reason:" + error + @", please go to FAQ section and try again.", Product.pd_title);
                    }
                }
            }
        }
    }
}
