/*
 * Checks the resource texts through reflection and the ResourceManager: every string key has a
 * non-blank text in the neutral and English sets, and formatted texts accept the arguments their
 * callers pass.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;
using Texts = LANLETIA.Resources.Resources;

namespace LANLETIA.Tests;

public class ResourceTests
{
    /// <summary>
    /// The generated resource class also exposes ResourceManager and Culture, which are not
    /// strings, so only text keys remain.
    /// </summary>
    private static readonly string[] Keys = typeof(Texts)
        .GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Where(p => p.PropertyType == typeof(string))
        .Select(p => p.Name)
        .ToArray();

    [Theory]
    [InlineData("")]
    [InlineData("en-US")]
    public void EveryKeyHasATextInEachLanguage(string culture)
    {
        // tryParents false keeps the English set from borrowing neutral texts, so a key missing in
        // en-US comes out null and fails.
        var set = Texts.ResourceManager.GetResourceSet(new CultureInfo(culture), true, false)!;
        // Pins the key count, so adding or removing a resource key requires updating 68.
        Assert.Equal(68, Keys.Length);
        Assert.All(Keys, key => Assert.False(string.IsNullOrWhiteSpace(set.GetString(key)), key));
    }

    [Theory]
    [InlineData("zh-CN")]
    [InlineData("en-US")]
    public void FormattedTextsTakeTheArgumentsTheirCallersPass(string culture)
    {
        string Text(string key) => Texts.ResourceManager.GetString(key, new CultureInfo(culture))!;

        Assert.Contains("7", string.Format(Text("total_page"), 7));
        // serial_err has no placeholder: with zero arguments a "{0}" would throw FormatException,
        // and the extra argument below is ignored.
        Assert.Equal(Text("serial_err"), string.Format(Text("serial_err")));
        Assert.Equal(Text("serial_err"), string.Format(Text("serial_err"), "Frame"));
        Assert.Contains("COM9", string.Format(Text("serial_ocuupied"), "COM9"));
        Assert.Contains("denied", string.Format(Text("serial_open_fail"), "denied"));
        Assert.Contains("bad frame", string.Format(Text("data_err"), "bad frame"));
    }
}
