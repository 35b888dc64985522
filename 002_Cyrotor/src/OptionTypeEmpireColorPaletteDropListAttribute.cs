/*
 * Option drop-list attribute whose items are the names of all palettes in the palette database.
 * The list is cached in static fields shared by every instance and rebuilt only when the runtime
 * hash key changes.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

public class OptionTypeEmpireColorPaletteDropListAttribute : Cyrotor.Unity.Options.OptionTypeDropListAttribute
{
  private static string runtimeHash;
  private static string[] paletteNames;

  public OptionTypeEmpireColorPaletteDropListAttribute(string title)
    : base(title, null)
  {
  }

  public override string[] Items
  {
    get
    {
      string headHash = String.Empty;
      IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
      if (runtimeService != null)
        headHash = runtimeService.Runtime.HashKey;
      if (headHash != OptionTypeEmpireColorPaletteDropListAttribute.runtimeHash)
      {
        OptionTypeEmpireColorPaletteDropListAttribute.runtimeHash = headHash;
        IDatabase<Palette> database = Databases.GetDatabase<Palette>(false);
        // If the database is missing, the previous list stays while the hash is still updated.
        if (database != null)
          OptionTypeEmpireColorPaletteDropListAttribute.paletteNames = database.Select(palette => (string)palette.Name).ToArray<string>();
      }
      // An empty or never-built list falls back to a single Standard entry.
      if (paletteNames == null || paletteNames.Length == 0)
        paletteNames = new string[] { "Standard" };
      return paletteNames;
    }
    // Assignments are ignored, because the items are always built from the database.
    set { }
  }
}
