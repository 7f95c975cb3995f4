using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VisualHint.SmartPropertyGrid;

namespace FamiliesSync
{
    /// <summary>
    /// Contains To SQLite file information
    /// </summary>
    [Serializable]
    public class ToSqliteFileInfo : FilterablePropertyBase
    {
        #region Private Fields

        /// <summary>
        /// Notified through AdjustUI after every accepted file name change, so it must be non-null
        /// before either file name setter runs.
        /// </summary>
        private FormGetToSqliteFileInfo parentForm;
        /// <summary>
        /// Only read for the default SQLite folder from its settings when no output file has been
        /// chosen yet.
        /// </summary>
        private Form1 form1;
        private string familyFileName;
        private string sqliteFileName;
        private bool readOnly;

        #endregion

        #region Constructor
        public ToSqliteFileInfo(FormGetToSqliteFileInfo parentForm, Form1 form1, bool chooseSqliteFile)
            : base()
        {
            this.parentForm = parentForm;
            this.form1 = form1;
            // Set before any file name is assigned; the grid uses it through DynamicPropertyFilter
            // to decide whether SQLiteFileName is shown.
            ChooseSqliteFile = chooseSqliteFile;
        }

        #endregion 
        #region Public Properties

        [SRCategoryAttribute("")]
        [SRDisplayNameAttribute("FamilyFileName")]
        [SRDescriptionAttribute("_FromFamilyFileName")]
        [Editor(typeof(ToSqliteInputFileSelectorTypeEditor), typeof(UITypeEditor))]
        [PropertyId(1)]
        [SortedProperty(1)]
        public string FamilyFileName
        {
            get
            {
                return familyFileName;
            }
            set
            {
                // An empty or null value leaves the old name and the derived SQLite name
                // untouched, and AdjustUI is not called.
                if (string.IsNullOrEmpty(value))
                {
                    return; // Don't allow value to be overwritten by null or empty
                }
                familyFileName = value;

                // Set default SQLite file name whenever Family File Name is set
                if (string.IsNullOrEmpty(familyFileName))
                    SQLiteFileName = "";
                else
                {
                    // Take base name of family file and add ".sqlite" extension 
                    string autoSQLiteFileName = Path.GetFileNameWithoutExtension(familyFileName) + @".sqlite";

                    // If the user has already specified a SQLite file name, use its directory
                    // Otherwise, use SQLite path from settings file
                    string autoSQLiteFileDir = "";
                    // The directory is taken from the existing SQLite name before it is replaced,
                    // so a folder the user already picked is kept; only the file part follows the
                    // family file. E.g. "C:\Out\old.sqlite" plus family file "D:\Trees\Smith.fdb"
                    // gives "C:\Out\Smith.sqlite".
                    if (string.IsNullOrEmpty(sqliteFileName))
                        autoSQLiteFileDir = form1.settings.SQLitePath;
                    else
                        autoSQLiteFileDir = Path.GetDirectoryName(sqliteFileName);

                    // Assigning through the property rather than the field runs its empty-value
                    // guard and its own AdjustUI call, so the UI is adjusted twice per family file
                    // change.
                    SQLiteFileName = Path.Combine(autoSQLiteFileDir, autoSQLiteFileName);
                }

                parentForm.AdjustUI();
            }
        } 

        [SRCategoryAttribute("")]
        [SRDisplayNameAttribute("SQLiteFileName")]
        [SRDescriptionAttribute("_ToSQLiteFileName")]
        [Editor(typeof(ToSqliteOutputFileSelectorTypeEditor), typeof(UITypeEditor))]
        [DynamicPropertyFilter("ChooseSqliteFile", "True")]
        [SortedProperty(2)]
        public string SQLiteFileName
        {
            get
            {
                return sqliteFileName;
            }
            set
            {
                // Null or empty is ignored so that a cancelled file dialog cannot clear the chosen
                // output file.
                if (string.IsNullOrEmpty(value))
                {
                    return; // Don't allow value to be overwritten by null or empty
                }
                sqliteFileName = value;
                parentForm.AdjustUI();
            }
        } 
        
        
        [SRCategoryAttribute("")]
        [SRDisplayNameAttribute("ReadOnly")]
        [SRDescriptionAttribute("_ReadOnly")]
        [SortedProperty(11)]
        [PropertyFeelAttribute("checkbox")]
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
            }
        }

        [Browsable(false)]
        public bool ChooseSqliteFile
        {
            get;
            set;
        } 
        
        #endregion 
    }

    /// <summary>
    /// Class to pop up dialog to select families input file
    /// </summary>
    public class ToSqliteInputFileSelectorTypeEditor : UITypeEditor
    {

        /// <summary>
        /// This method is called by the Property Grid to determine what kind 
        /// of component it is dealing with.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Without a target instance the base style is returned, so no browse button is
            // offered.
            if (context == null || context.Instance == null)
            {
                return base.GetEditStyle(context);
            }

            return UITypeEditorEditStyle.Modal;
        } // GetEditStyle()


        /// <summary>
        /// Edits the specified object's value using the editor style indicated by GetEditStyle.
        /// </summary>
        public override object EditValue(
            System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider,
            object value)
        {
            // With no context, instance or service provider the value is passed back unchanged and
            // no dialog is shown.
            if (context == null || context.Instance == null || provider == null)
            {
                return value;
            }

            try
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                StringBuilder sb = new StringBuilder();
                string defaultExt = "";
                // When the program is limited to GEDCOM, only .ged files are offered; otherwise
                // .fdb is listed first and is the default.
                if (!Form1.IsGedFamilies)
                {
                    sb.Append(@"Legacy Databases (*.fdb)|*.fdb");  // Legacy .fdb format
                    sb.Append(@"|GEDCOM Files (*.ged)|*.ged"); // Generic .ged format
                    defaultExt = "fdb";
                }
                else
                {
                    sb.Append(@"GEDCOM Files (*.ged)|*.ged"); // Generic .ged format
                    defaultExt = "ged";
                }

                string initDir = "";
                OpenFileDialog dlg = new OpenFileDialog
                {
                    CheckFileExists = true,  // Check If File Exists
                    DefaultExt = defaultExt, // Default file extension
                    Filter = sb.ToString(),  // Filter files by extension
                    Title = SR.GetString("SelectFamilyFile")
                };
                string filename = (string)value;
                // With no current file the dialog starts in its own default directory and first
                // filter.
                if (!string.IsNullOrEmpty(filename))
                {
                    initDir = Path.GetDirectoryName(filename);
                    dlg.InitialDirectory = initDir;
                    // FilterIndex is one-based, so 2 selects the GEDCOM entry, which exists only
                    // in the two-entry filter built above; a current .ged file reopens with that
                    // filter active.
                    if (!Form1.IsGedFamilies)
                    {
                        string extension = Path.GetExtension(filename);
                        if (extension.Equals(@".ged", StringComparison.InvariantCultureIgnoreCase))
                            dlg.FilterIndex = 2;
                    }
                }

                // Disposes the dialog after it closes, whether or not a file was picked.
                using (dlg)
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        value = dlg.FileName;
                    }
                    else
                    {
                        // A cancelled dialog returns null; the FamilyFileName setter ignores null,
                        // so cancelling keeps the previous file rather than clearing it.
                        value = null;
                    }
                }
            }
            finally
            {
            }

            return value;
        } // EditValue()

    } // ToSqliteInputFileSelectorTypeEditor


    /// <summary>
    /// Class to pop up dialog to select SQLite output file
    /// </summary>
    public class ToSqliteOutputFileSelectorTypeEditor : UITypeEditor
    {

        /// <summary>
        /// This method is called by the Property Grid to determine what kind 
        /// of component it is dealing with.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            if (context == null || context.Instance == null)
            {
                return base.GetEditStyle(context);
            }

            return UITypeEditorEditStyle.Modal;
        } // GetEditStyle()


        /// <summary>
        /// Edits the specified object's value using the editor style indicated by GetEditStyle.
        /// </summary>
        public override object EditValue(
            System.ComponentModel.ITypeDescriptorContext context,
            IServiceProvider provider,
            object value)
        {
            // With no context, instance or service provider the value is passed back unchanged and
            // no dialog is shown.
            if (context == null || context.Instance == null || provider == null)
            {
                return value;
            }

            try
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                SaveFileDialog dlg = new SaveFileDialog
                {
                    Filter = @"SQLite Databases (*.sqlite)|*.sqlite",  // Filter SQLite database files by extension
                    Title = SR.GetString("SelectSQLiteFile")
                };
                string filename = (string)value;
                if (!string.IsNullOrEmpty(filename))
                {
                    // The current output path splits into folder and name so the save dialog opens
                    // on the existing file, e.g. "C:\Out\Smith.sqlite" opens in "C:\Out" with
                    // "Smith.sqlite" filled in.
                    dlg.InitialDirectory = Path.GetDirectoryName(filename);
                    dlg.FileName = Path.GetFileName(filename);
                    // The output file may not exist yet, since the conversion creates it.
                    dlg.CheckFileExists = false;
                }

                using (dlg)
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                        value = dlg.FileName;
                    else
                        value = null;
                }
            }
            finally
            {
            }

            return value;
        } // EditValue()

    } // ToSqliteOutputFileSelectorTypeEditor
} // FamiliesSync
