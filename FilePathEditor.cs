/*
 * Lets a property grid edit a string setting by picking a folder in a modal dialog; Settings
 * attaches it to its path properties. GetEditStyle asks for a modal editor only when an instance
 * is present, which is the same test EditValue makes.
 */
namespace FamiliesSync
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;

    public class FilePathEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context,
                                         IServiceProvider provider,
                                         object value)
        {
            if ((context != null) && (context.Instance != null) && (provider != null))
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.ShowNewFolderButton = false;
                    // The dialog starts at the current path, so value must be a string or null or
                    // the cast throws.
                    dialog.SelectedPath = (string)value;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        value = dialog.SelectedPath;
                    }
                }
            }
            // If the dialog is cancelled, or the context or provider is missing, the original
            // value comes back unchanged.
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if ((context != null) && (context.Instance != null))
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(context);
        }
    }
}
