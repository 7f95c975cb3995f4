using System;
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
                Assert.False(form1.SetLabelAction("Reading"));
                Button cancel = (Button)form1.Controls.Find("buttonCancel", true)[0];
                cancel.Enabled = true;
                cancel.PerformClick();
                Assert.True(form1.SetLabelAction("Reading"));
                Assert.True(form1.UpdateProgress(50));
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
                form.Shown += (s, e) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();
                Assert.Equal(expected, form.ShowDialog());
                Assert.Equal(lastChanged, form.GetDate());
            }
        }
    }
}
