using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Brimeto.faCADes_lib.View;
using Xunit;

namespace faCADes.Tests;

public class TextsTests {
    [Fact]
    public void EveryKeyResolvesToItsValueFromTheEmbeddedResource() {
        var resx = XDocument.Load(ResxPath()).Root.Elements("data")
            .ToDictionary(d => (string) d.Attribute("name"), d => (string) d.Element("value"));
        var keys = typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string)).ToList();
        Assert.Equal(194, keys.Count);
        Assert.All(keys, p => Assert.Equal(resx[p.Name], p.GetValue(null)));
    }

    private static string ResxPath([CallerFilePath] string here = "") =>
        Path.Combine(Path.GetDirectoryName(here), "../../Brimeto/src/faCADes_lib/View/Texts.resx");
}
