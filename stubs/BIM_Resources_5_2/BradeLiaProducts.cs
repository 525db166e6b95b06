// Stand-in for the maker's product registry: the desktop product, its icon and its settings folder.
using System;
using System.IO;

namespace BradeLia.Common.Products;

public class BradeLiaProduct
{
    public BradeLiaProduct(string iconFileName, string settingsPath)
    {
        IconFileName = iconFileName;
        SettingsPath = settingsPath;
    }

    public string IconFileName { get; }

    /// <summary>
    /// Folder under the user's application data, with its own leading separator.
    /// </summary>
    public string SettingsPath { get; }
}

public static class BradeLiaProducts
{
    public static BradeLiaProduct BradeLiaDesktop { get; } =
        new("BradeLiaDesktop.png", Path.DirectorySeparatorChar + Path.Combine("BradeLia", "Desktop"));

    public static BradeLiaProduct ApplicationProduct { get; private set; } = BradeLiaDesktop;

    /// <summary>
    /// Makes the product the running one and creates its settings folder.
    /// </summary>
    public static void SetAsCurrentApplicationProduct(BradeLiaProduct product)
    {
        ApplicationProduct = product;
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + product.SettingsPath);
    }
}
