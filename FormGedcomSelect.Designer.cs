namespace FamiliesSync
{
  partial class FormGedcomSelect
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
      this.label1 = new System.Windows.Forms.Label();
      this.dateTimePickerSince = new System.Windows.Forms.DateTimePicker();
      this.buttonWholeFile = new System.Windows.Forms.Button();
      this.buttonChanges = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 15);
      this.label1.Name = "label1";
      this.label1.Text = "Transfer the whole file, or only the changes made since:";
      // 
      // dateTimePickerSince
      // 
      this.dateTimePickerSince.CustomFormat = "yyyy-MM-dd HH:mm:ss";
      this.dateTimePickerSince.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
      this.dateTimePickerSince.Location = new System.Drawing.Point(15, 45);
      this.dateTimePickerSince.Name = "dateTimePickerSince";
      this.dateTimePickerSince.Size = new System.Drawing.Size(200, 26);
      this.dateTimePickerSince.TabIndex = 0;
      // 
      // buttonWholeFile
      // 
      this.buttonWholeFile.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.buttonWholeFile.Location = new System.Drawing.Point(15, 90);
      this.buttonWholeFile.Name = "buttonWholeFile";
      this.buttonWholeFile.Size = new System.Drawing.Size(120, 30);
      this.buttonWholeFile.TabIndex = 1;
      this.buttonWholeFile.Text = "Whole file";
      // 
      // buttonChanges
      // 
      this.buttonChanges.DialogResult = System.Windows.Forms.DialogResult.No;
      this.buttonChanges.Location = new System.Drawing.Point(145, 90);
      this.buttonChanges.Name = "buttonChanges";
      this.buttonChanges.Size = new System.Drawing.Size(120, 30);
      this.buttonChanges.TabIndex = 2;
      this.buttonChanges.Text = "Changes only";
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(275, 90);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(100, 30);
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "Cancel";
      // 
      // FormGedcomSelect
      // 
      this.AcceptButton = this.buttonWholeFile;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(390, 135);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.dateTimePickerSince);
      this.Controls.Add(this.buttonWholeFile);
      this.Controls.Add(this.buttonChanges);
      this.Controls.Add(this.buttonCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormGedcomSelect";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "SQLite to GEDCOM";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.DateTimePicker dateTimePickerSince;
    private System.Windows.Forms.Button buttonWholeFile;
    private System.Windows.Forms.Button buttonChanges;
    private System.Windows.Forms.Button buttonCancel;
  }
}
