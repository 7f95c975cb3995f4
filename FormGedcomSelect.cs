using System;
using System.Windows.Forms;

namespace FamiliesSync
{
  /// <summary>
  /// Asks whether the whole file (DialogResult.Yes) or only the changes since a date
  /// (DialogResult.No, date from GetDate) go to the GEDCOM file.
  /// </summary>
  public partial class FormGedcomSelect : Form
  {
    public FormGedcomSelect(DateTime lastChanged)
    {
      InitializeComponent();
      dateTimePickerSince.Value = lastChanged;
    }

    public DateTime GetDate()
    {
      return dateTimePickerSince.Value;
    }
  }
}
