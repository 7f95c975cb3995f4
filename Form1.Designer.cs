namespace FamiliesSync
{
  partial class Form1
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panelCommands = new System.Windows.Forms.FlowLayoutPanel();
      this.buttonToSqlite = new System.Windows.Forms.Button();
      this.buttonSqliteToLegacy = new System.Windows.Forms.Button();
      this.buttonSqliteToGedcom = new System.Windows.Forms.Button();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.propertyGridSettings = new FamiliesSync.FSPropertyGrid(this.components);
      this.textBoxLog = new System.Windows.Forms.TextBox();
      this.panelStatus = new System.Windows.Forms.Panel();
      this.labelAction = new System.Windows.Forms.Label();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.buttonCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.propertyGridSettings)).BeginInit();
      this.panelCommands.SuspendLayout();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.panelStatus.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelCommands
      // 
      this.panelCommands.AutoSize = true;
      this.panelCommands.Controls.Add(this.buttonToSqlite);
      this.panelCommands.Controls.Add(this.buttonSqliteToLegacy);
      this.panelCommands.Controls.Add(this.buttonSqliteToGedcom);
      this.panelCommands.Controls.Add(this.buttonHelp);
      this.panelCommands.Dock = System.Windows.Forms.DockStyle.Top;
      this.panelCommands.Name = "panelCommands";
      this.panelCommands.TabIndex = 0;
      // 
      // buttonToSqlite
      // 
      this.buttonToSqlite.AutoSize = true;
      this.buttonToSqlite.Name = "buttonToSqlite";
      this.buttonToSqlite.TabIndex = 0;
      this.buttonToSqlite.Text = "To SQLite...";
      this.buttonToSqlite.Click += new System.EventHandler(this.buttonToSqlite_Click);
      // 
      // buttonSqliteToLegacy
      // 
      this.buttonSqliteToLegacy.AutoSize = true;
      this.buttonSqliteToLegacy.Name = "buttonSqliteToLegacy";
      this.buttonSqliteToLegacy.TabIndex = 1;
      this.buttonSqliteToLegacy.Text = "SQLite to Legacy...";
      this.buttonSqliteToLegacy.Click += new System.EventHandler(this.buttonSqliteToLegacy_Click);
      // 
      // buttonSqliteToGedcom
      // 
      this.buttonSqliteToGedcom.AutoSize = true;
      this.buttonSqliteToGedcom.Name = "buttonSqliteToGedcom";
      this.buttonSqliteToGedcom.TabIndex = 2;
      this.buttonSqliteToGedcom.Text = "SQLite to GEDCOM...";
      this.buttonSqliteToGedcom.Click += new System.EventHandler(this.buttonSqliteToGedcom_Click);
      // 
      // buttonHelp
      // 
      this.buttonHelp.AutoSize = true;
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.TabIndex = 3;
      this.buttonHelp.Text = "Help";
      this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Panel1.Controls.Add(this.propertyGridSettings);
      this.splitContainer1.Panel2.Controls.Add(this.textBoxLog);
      this.splitContainer1.Size = new System.Drawing.Size(900, 500);
      this.splitContainer1.SplitterDistance = 450;
      this.splitContainer1.TabIndex = 1;
      // 
      // propertyGridSettings
      // 
      this.propertyGridSettings.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propertyGridSettings.Name = "propertyGridSettings";
      this.propertyGridSettings.TabIndex = 0;
      // 
      // textBoxLog
      // 
      this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBoxLog.Multiline = true;
      this.textBoxLog.Name = "textBoxLog";
      this.textBoxLog.ReadOnly = true;
      this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.textBoxLog.TabIndex = 0;
      // 
      // panelStatus
      // 
      this.panelStatus.Controls.Add(this.labelAction);
      this.panelStatus.Controls.Add(this.progressBar1);
      this.panelStatus.Controls.Add(this.buttonCancel);
      this.panelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panelStatus.Name = "panelStatus";
      this.panelStatus.Size = new System.Drawing.Size(900, 30);
      this.panelStatus.TabIndex = 2;
      // 
      // labelAction
      // 
      this.labelAction.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelAction.Name = "labelAction";
      this.labelAction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // progressBar1
      // 
      this.progressBar1.Dock = System.Windows.Forms.DockStyle.Right;
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(250, 30);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Dock = System.Windows.Forms.DockStyle.Right;
      this.buttonCancel.Enabled = false;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(90, 30);
      this.buttonCancel.TabIndex = 0;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // Form1
      // 
      this.ClientSize = new System.Drawing.Size(900, 600);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.panelStatus);
      this.Controls.Add(this.panelCommands);
      this.Name = "Form1";
      this.Text = "FamiliesSync";
      ((System.ComponentModel.ISupportInitialize)(this.propertyGridSettings)).EndInit();
      this.panelCommands.ResumeLayout(false);
      this.panelCommands.PerformLayout();
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.Panel2.PerformLayout();
      this.splitContainer1.ResumeLayout(false);
      this.panelStatus.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.FlowLayoutPanel panelCommands;
    private System.Windows.Forms.Button buttonToSqlite;
    private System.Windows.Forms.Button buttonSqliteToLegacy;
    private System.Windows.Forms.Button buttonSqliteToGedcom;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private FSPropertyGrid propertyGridSettings;
    private System.Windows.Forms.TextBox textBoxLog;
    private System.Windows.Forms.Panel panelStatus;
    private System.Windows.Forms.Label labelAction;
    private System.Windows.Forms.ProgressBar progressBar1;
    private System.Windows.Forms.Button buttonCancel;
  }
}
