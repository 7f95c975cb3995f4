namespace Families.Properties
{
  using System.Drawing;
  using System.Resources;

  /// <summary>The program's own images, from Properties/Resources.resx.</summary>
  internal class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
          resourceMan = new ResourceManager("Families.Properties.Resources", typeof(Resources).Assembly);
        return resourceMan;
      }
    }

    /// <summary>The icon of the GEDCOM-only variant.</summary>
    internal static Icon GedFamiliesSync
    {
      get { return (Icon)ResourceManager.GetObject("GedFamiliesSync"); }
    }
  }
}
