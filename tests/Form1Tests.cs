/*
 * These tests show real Form1 and FormGedcomSelect windows and act on them through their buttons.
 * They check three things: the cancel flag that SetLabelAction and UpdateProgress report, that
 * Help opens where its page cannot be written, and the result each button of the GEDCOM choice
 * dialog closes with. The assembly attribute runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests open WinForms windows, which run on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FamiliesSync.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void SetLabelActionReportsCancelUntilTheNextTransfer()
        {
            using (Form1 form1 = new Form1())
            {
                form1.Show();
                // No cancel has been clicked yet, so the form does not report one.
                Assert.False(form1.SetLabelAction("Reading"));
                Button cancel = (Button)form1.Controls.Find("buttonCancel", true)[0];
                // The button is enabled by hand because PerformClick does nothing on a button that
                // cannot be selected. The form was shown first for the same reason.
                cancel.Enabled = true;
                cancel.PerformClick();
                // From the click on, both calls return true.
                Assert.True(form1.SetLabelAction("Reading"));
                Assert.True(form1.UpdateProgress(50));
            }
        }

        // Help opens even where its page cannot be saved in the current folder (here a folder
        // holds that name).
        [Fact]
        public void HelpOpensWhereItsPageCannotBeSaved()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A folder named like the help page makes it impossible to write that page into the
            // current folder.
            Directory.CreateDirectory(Path.Combine(dir, "familyfilesview.htm"));
            string current = Environment.CurrentDirectory;
            // The finally block restores the current folder and deletes the temporary one, even
            // when an assert fails.
            Environment.CurrentDirectory = dir;
            try
            {
                using (Form1 form1 = new Form1())
                {
                    form1.Show();
                    ((Button)form1.Controls.Find("buttonHelp", true)[0]).PerformClick();
                    // Assert.Single also fails if a second help window is open. The using
                    // statement closes the one found.
                    using (FormHelp help = Assert.Single(Application.OpenForms.OfType<FormHelp>()))
                        Assert.Equal("FamiliesSync Help", help.Text);
                }
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData("buttonWholeFile", DialogResult.Yes)]
        [InlineData("buttonChanges", DialogResult.No)]
        [InlineData("buttonCancel", DialogResult.Cancel)]
        public void FormGedcomSelectClosesWithTheChosenResult(string button, DialogResult expected)
        {
            DateTime lastChanged = new DateTime(2020, 5, 17, 10, 30, 0);
            using (FormGedcomSelect form = new FormGedcomSelect(lastChanged))
            {
                // The click happens from Shown, inside the message loop of ShowDialog, so
                // ShowDialog returns the result that button sets.
                form.Shown += (s, e) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();
                Assert.Equal(expected, form.ShowDialog());
                // The date given to the constructor comes back unchanged whichever button closes
                // the dialog.
                Assert.Equal(lastChanged, form.GetDate());
            }
        }
    }
}
