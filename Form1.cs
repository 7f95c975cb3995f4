using System;
using System.IO;
using System.Windows.Forms;

namespace FamiliesSync
{
  public partial class Form1 : Form
  {
    // The GEDCOM-only variant is started with the switch /gedfamilies.
    public static bool IsGedFamilies = Array.IndexOf(Environment.GetCommandLineArgs(), "/gedfamilies") > 0;
    public static string AppName = IsGedFamilies ? "GedFamiliesSync" : "FamiliesSync";

    public Settings settings = new Settings();
    // The key of Legacy 6/7's default picture folder in its settings.
    public string DefaultPicturePath = "DefaultPicturePath";
    private bool cancelRequested = false;

    public Form1()
    {
      InitializeComponent();
      this.Text = AppName;
      if (IsGedFamilies)
      {
        this.Icon = Families.Properties.Resources.GedFamiliesSync;
        buttonSqliteToLegacy.Visible = false;
      }
      settings.PropertyChanged += (s, e) => settings.Save();
      propertyGridSettings.SelectedObject = settings;
    }

    public void LogMessage(string message)
    {
      textBoxLog.AppendText(DateTime.Now.ToString("HH:mm:ss ") + message + Environment.NewLine);
    }

    /// <summary>
    /// Shows the current action and lets the window handle input. Returns true once the user has
    /// pressed Cancel, until the next transfer starts.
    /// </summary>
    public bool SetLabelAction(string text)
    {
      labelAction.Text = text;
      Application.DoEvents();
      return cancelRequested;
    }

    /// <summary>Moves the progress bar to a percentage; returns true once Cancel was pressed.</summary>
    public bool UpdateProgress(int progress)
    {
      progressBar1.Value = progress;
      Application.DoEvents();
      return cancelRequested;
    }

    /// <summary>
    /// Reads a Legacy 6/7 user setting, a "key=value" line of an .ini file in its installation
    /// folder; null when there is none.
    /// </summary>
    public string GetUserSetting(string key)
    {
      if (string.IsNullOrEmpty(settings.LegacyPath) || !Directory.Exists(settings.LegacyPath))
        return null;
      foreach (string file in Directory.GetFiles(settings.LegacyPath, "*.ini"))
      {
        foreach (string line in File.ReadAllLines(file))
        {
          if (line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            return line.Substring(key.Length + 1).Trim();
        }
      }
      return null;
    }

    /// <summary>The picture size in pixels; Auto is 1024.</summary>
    private int PictureResolution()
    {
      if (settings.MaxPictureResolution == Settings.Resolution.Auto)
        return (int)Settings.Resolution.R1024;
      return (int)settings.MaxPictureResolution;
    }

    /// <summary>
    /// Runs a transfer, then shows its summary, or its error in a message box and the log. An empty
    /// result means the user declined and is no error.
    /// </summary>
    private void RunTransfer(Func<string> transfer)
    {
      cancelRequested = false;
      panelCommands.Enabled = false;
      buttonCancel.Enabled = true;
      try
      {
        string result = transfer();
        if (!string.IsNullOrEmpty(result))
        {
          LogMessage(result);
          MessageBox.Show(this, result, AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
      catch (Exception ex)
      {
        LogMessage(ex.Message);
        MessageBox.Show(this, ex.Message, AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        panelCommands.Enabled = true;
        buttonCancel.Enabled = false;
        labelAction.Text = "";
        progressBar1.Value = 0;
      }
    }

    private void buttonToSqlite_Click(object sender, EventArgs e)
    {
      using (FormGetToSqliteFileInfo dlg = new FormGetToSqliteFileInfo(this, "Transfer to SQLite", true))
      {
        if (dlg.ShowDialog(this) != DialogResult.OK)
          return;
        ToSqliteFileInfo info = dlg.ToSqliteFileInfo;
        settings.LastReadOnly = info.ReadOnly;
        if (Path.GetExtension(info.FamilyFileName).Equals(".ged", StringComparison.OrdinalIgnoreCase))
          RunTransfer(() => GedToSqlite.Convert(this, PictureResolution(), info.FamilyFileName, info.SQLiteFileName, info.ReadOnly, UpdateProgress));
        else
          RunTransfer(() => FdbToSqlite.Convert(this, PictureResolution(), info.FamilyFileName, info.SQLiteFileName, info.ReadOnly, UpdateProgress));
      }
    }

    /// <summary>Asks for the .sqlite to read, then for the family file to write; null if declined.</summary>
    private string[] ChooseFromSqliteFiles(string filter, string extension)
    {
      using (OpenFileDialog open = new OpenFileDialog())
      using (SaveFileDialog save = new SaveFileDialog())
      {
        open.Filter = "SQLite files (*.sqlite)|*.sqlite|All files (*.*)|*.*";
        open.FileName = settings.LastSQLiteFilename;
        if (string.IsNullOrEmpty(open.FileName))
          open.InitialDirectory = settings.SQLitePath;
        if (open.ShowDialog(this) != DialogResult.OK)
          return null;
        save.Filter = filter;
        save.FileName = Path.GetFileNameWithoutExtension(open.FileName) + settings.FilenameSuffix + extension;
        save.InitialDirectory = Path.GetDirectoryName(string.IsNullOrEmpty(settings.LastDestinationFamilyFilename)
          ? open.FileName : settings.LastDestinationFamilyFilename);
        if (save.ShowDialog(this) != DialogResult.OK)
          return null;
        settings.LastSQLiteFilename = open.FileName;
        settings.LastDestinationFamilyFilename = save.FileName;
        return new string[] { open.FileName, save.FileName };
      }
    }

    private void buttonSqliteToLegacy_Click(object sender, EventArgs e)
    {
      string[] files = ChooseFromSqliteFiles("Legacy family files (*.fdb)|*.fdb", ".fdb");
      if (files == null)
        return;
      bool copyMedia = false;
      using (FolderBrowserDialog folder = new FolderBrowserDialog())
      {
        folder.Description = "Folder for the media added on the device (Cancel: no media)";
        folder.SelectedPath = settings.LastNewMediaPath;
        if (folder.ShowDialog(this) == DialogResult.OK)
        {
          settings.LastNewMediaPath = folder.SelectedPath;
          copyMedia = true;
        }
      }
      RunTransfer(() => SqliteToFdb.Convert(this, files[0], files[1], settings.LastNewMediaPath, copyMedia, UpdateProgress));
    }

    private void buttonSqliteToGedcom_Click(object sender, EventArgs e)
    {
      string[] files = ChooseFromSqliteFiles("GEDCOM files (*.ged)|*.ged", ".ged");
      if (files != null)
        RunTransfer(() => SqliteToGed.Convert(this, files[0], files[1], UpdateProgress));
    }

    private void buttonHelp_Click(object sender, EventArgs e)
    {
      new FormHelp().Show(this);
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      cancelRequested = true;
    }
  }
}
