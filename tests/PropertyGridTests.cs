/*
 * Tests check that the custom property grid rejects an empty device-type selection without
 * changing the settings, and that the SQLite file info lists its file name only when that file is
 * chosen.
 */
using System;
using System.ComponentModel;
using Xunit;

namespace FamiliesSync.Tests
{
    public class PropertyGridTests
    {
        // Creates a control, so under Mono it needs a display (xvfb-run).
        [Fact]
        public void GridRefusesDeviceTypesWithNoFlagSet()
        {
            Settings settings = new Settings();
            settings.DeviceTypes = Settings.DeviceType.Android;
            using (FSPropertyGrid grid = new FSPropertyGrid(new Container()))
            {
                grid.SelectedObject = settings;
                // Casting to the base PropertyGrid reads the object the grid actually shows, so
                // the descriptor targets that object.
                object shown = ((System.Windows.Forms.PropertyGrid)grid).SelectedObject;
                PropertyDescriptor deviceTypes = TypeDescriptor.GetProperties(shown)["DeviceTypes"];

                // Zero clears every flag, which is the case the grid must refuse.
                ArgumentException e = Assert.Throws<ArgumentException>(() => deviceTypes.SetValue(shown, (Settings.DeviceType)0));
                Assert.Equal("You must check at least one item", e.Message);
                // The rejected value never reaches the settings, so Android stays selected.
                Assert.Equal(Settings.DeviceType.Android, settings.DeviceTypes);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SqliteFileNameIsShownOnlyWhenChosen(bool chooseSqliteFile)
        {
            ToSqliteFileInfo info = new ToSqliteFileInfo(null, null, chooseSqliteFile);

            // Filtering on BrowsableAttribute.Yes keeps only properties the grid would display.
            PropertyDescriptorCollection shown = TypeDescriptor.GetProperties(info, new Attribute[] { BrowsableAttribute.Yes });

            Assert.Equal(chooseSqliteFile, shown["SQLiteFileName"] != null);
            Assert.NotNull(shown["FamilyFileName"]);
        }
    }
}
