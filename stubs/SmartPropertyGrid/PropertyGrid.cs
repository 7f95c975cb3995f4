// Stand-in for the commercial VisualHint SmartPropertyGrid control, built on the Windows Forms PropertyGrid:
// the grid itself, which shows its object through GridObject.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    public class PropertyGrid : System.Windows.Forms.PropertyGrid, ISupportInitialize
    {
        public enum NavigationKeyModes
        {
            ArrowKeys
        }

        public enum ReadOnlyVisuals
        {
            ReadOnlyFeel
        }

        public enum TabKeyNavigationModes
        {
            TabKeyWithAutoFocus
        }

        public enum ToolTipModes
        {
            ToolTipsOnValuesAndLabels
        }

        public delegate void PropertyCreatedEventHandler(object sender, PropertyCreatedEventArgs e);

        // Raised for each property shown, once the grid holds its rows.
        public event PropertyCreatedEventHandler PropertyCreated;

        public PropertyGrid()
        {
            // No toolbar: its alphabetical view would not keep the order GridObject gives.
            ToolbarVisible = false;
        }

        public new object SelectedObject
        {
            set
            {
                GridObject shown = new GridObject(value, this);
                PropertyDescriptorCollection properties = shown.GetProperties();
                // Rows whose category is "" show without a category header.
                PropertySort = properties.Cast<PropertyDescriptor>().Any(p => p.Category.Length > 0) ? PropertySort.Categorized : PropertySort.NoSort;
                base.SelectedObject = shown;
                foreach (GridProperty property in properties)
                {
                    PropertyCreated?.Invoke(this, new PropertyCreatedEventArgs(property.Enumerator));
                }
            }
        }

        // On a form that Mono auto-scales, the rows area is scaled once more after it was laid
        // out and then stays too small; a resize lays it out again.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                Width++;
                Width--;
            }
        }

        // Selects the row of the property.
        public void SelectProperty(PropertyEnumerator propEnum)
        {
            GridItem root = SelectedGridItem;
            while (root != null && root.Parent != null)
            {
                root = root.Parent;
            }
            GridItem item = FindItem(root, propEnum.Property.Name);
            if (item != null)
            {
                SelectedGridItem = item;
            }
        }

        private static GridItem FindItem(GridItem parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (GridItem item in parent.GridItems)
            {
                if (item.PropertyDescriptor != null && item.PropertyDescriptor.Name == name)
                {
                    return item;
                }
                GridItem found = FindItem(item, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public Color CommentsBackColor
        {
            get { return HelpBackColor; }
            set { HelpBackColor = value; }
        }

        public bool CommentsVisibility
        {
            get { return HelpVisible; }
            set { HelpVisible = value; }
        }

        // Kept only: the Windows Forms grid does not expose these.
        public BorderStyle BorderStyle { get; set; }

        public int CommentsHeight { get; set; }

        public NavigationKeyModes NavigationKeyMode { get; set; }

        public bool NeedsControlKeyForHyperlinks { get; set; }

        public Type PropInPlaceTextBoxType { get; set; }

        public Color ReadOnlyForeColor { get; set; }

        public ReadOnlyVisuals ReadOnlyVisual { get; set; }

        public TabKeyNavigationModes TabKeyNavigationMode { get; set; }

        public ToolTipModes ToolTipMode { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class PropertyCreatedEventArgs : EventArgs
    {
        public PropertyCreatedEventArgs(PropertyEnumerator propEnum)
        {
            PropertyEnum = propEnum;
        }

        public PropertyEnumerator PropertyEnum { get; private set; }
    }

    // Points at one property of the grid.
    public class PropertyEnumerator
    {
        public PropertyEnumerator(Property property)
        {
            Property = property;
        }

        public Property Property { get; private set; }
    }

    public class Property
    {
        public Property(int id, string name)
        {
            Id = id;
            Name = name;
        }

        // From [PropertyId], 0 without one.
        public int Id { get; private set; }

        public string Name { get; private set; }
    }
}
