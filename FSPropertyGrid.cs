namespace FamiliesSync
{
    using System.ComponentModel;

    // The property grid the program's forms place.
    public class FSPropertyGrid : VisualHint.SmartPropertyGrid.PropertyGrid
    {
        public FSPropertyGrid(IContainer container)
        {
            container.Add(this);
        }
    }
}
