// Stand-in for the maker's UI extensions: reads an image embedded in this assembly. The art is
// missing, so the only image is a blank placeholder icon.
using System.Drawing;
using System.Linq;

namespace BradeLia.UI.Extensions;

public class EmbeddedResource
{
    private EmbeddedResource(Bitmap bitmap)
    {
        Bitmap = bitmap;
    }

    public Bitmap Bitmap { get; }

    public static EmbeddedResource GetResourceByName(string name)
    {
        var assembly = typeof(EmbeddedResource).Assembly;
        var resourceName = assembly.GetManifestResourceNames().First(n => n.EndsWith(name));
        return new EmbeddedResource(new Bitmap(assembly.GetManifestResourceStream(resourceName)!));
    }
}
