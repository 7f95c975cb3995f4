/*
 * Shows a ToSqliteFileInfo in the property grid so the user can pick a family file and a SQLite
 * file, prefilled from form1.settings. The constructor fills the object from the last-used names.
 * AdjustUI enables OK only when both names are set. The OK handler checks that the family file
 * exists, writes both names back to settings and closes with DialogResult.OK, after which callers
 * read the choices through the ToSqliteFileInfo property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;
using VisualHint.SmartPropertyGrid;

namespace FamiliesSync
{
  public partial class FormGetToSqliteFileInfo : Form
  {
    ToSqliteFileInfo toSqliteFileInfo = null;
    Form1 form1 = null;
    public static string LastFamilyFilename;
    /// <summary>
    /// chooseSqliteFile is handed to ToSqliteFileInfo and also decides whether a SQLite file name
    /// is proposed below.
    /// </summary>
    public FormGetToSqliteFileInfo(Form1 form1, string title, bool chooseSqliteFile)
    {
      InitializeComponent();
      if (Form1.IsGedFamilies)
        this.Icon = Families.Properties.Resources.GedFamiliesSync;
      this.form1 = form1;
      this.Text = title;
      this.toSqliteFileInfo = new ToSqliteFileInfo(this, form1, chooseSqliteFile);
      this.propertyGrid1.SelectedObject = this.toSqliteFileInfo;
      this.toSqliteFileInfo.FamilyFileName = form1.settings.LastSourceFamilyFilename;

      if (chooseSqliteFile)
      {
        string outFolder = "";
        if (!string.IsNullOrEmpty(form1.settings.LastDestinationSQLiteFilename))
          outFolder = Path.GetDirectoryName(form1.settings.LastDestinationSQLiteFilename);
        if (!string.IsNullOrEmpty(outFolder))
        {
          // Proposes the family file's base name with a .sqlite extension in the last destination
          // folder, e.g. last destination C:\out\old.sqlite and family smith.ged give
          // C:\out\smith.sqlite; with no earlier destination the SQLite name is left as it is.
          string outName = Path.GetFileNameWithoutExtension(toSqliteFileInfo.FamilyFileName) + ".sqlite";
          toSqliteFileInfo.SQLiteFileName = Path.Combine(outFolder, outName);

        }
      }
      this.toSqliteFileInfo.ReadOnly = form1.settings.LastReadOnly;
    }
    public void AdjustUI()
    {
      buttonOK.Enabled = !string.IsNullOrEmpty(toSqliteFileInfo.FamilyFileName)
        && !string.IsNullOrEmpty(toSqliteFileInfo.SQLiteFileName);
    }
    public ToSqliteFileInfo ToSqliteFileInfo
    {
      get
      {
        return this.toSqliteFileInfo;
      }
    }
    private void buttonOK_Click(object sender, EventArgs e)
    {
      if (!File.Exists(toSqliteFileInfo.FamilyFileName))
      {
        MessageBox.Show(toSqliteFileInfo.FamilyFileName + "\nFile not found",
          this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      // Only the family file is checked for existence; the SQLite name is saved to settings
      // unchecked, before the dialog result is set.
      form1.settings.LastDestinationSQLiteFilename = toSqliteFileInfo.SQLiteFileName;
      form1.settings.LastSourceFamilyFilename = toSqliteFileInfo.FamilyFileName;
      form1.settings.Save();
      DialogResult = System.Windows.Forms.DialogResult.OK;
      this.Close();
    }

    private void propertyGrid1_PropertyCreated(object sender, PropertyCreatedEventArgs e)
    {
      if (e.PropertyEnum.Property.Id == 1)
        propertyGrid1.SelectProperty(e.PropertyEnum);
    }
  }
}
