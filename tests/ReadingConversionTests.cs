using Power_Quality_Analyser;
using Xunit;

namespace LANLETIA.Tests;

/// <summary>
/// The live reading and every history row rest on these two conversions agreeing.
/// </summary>
public class ReadingConversionTests
{
    [Theory]
    [InlineData(1234, 3, 123.4, "AC 123.4mA")]
    [InlineData(1234, 5, 12340, "AC 12.34A")]
    [InlineData(1234, 26, -123.4, "DC -123.4mA")]
    [InlineData(5, 20, -5000, "DC -005A")]
    [InlineData(1234, 9, 1234, "OL")]
    [InlineData(1234, 99, double.NaN, "Error")]
    public void ValueAndTextAgreeForEachKindOfCode(int raw, int code, double milliamps, string text)
    {
        Assert.Equal(milliamps, Utils.CurrentWithPrefix(raw, code), 6);
        Assert.Equal(text, Utils.CurrentToStringWithUnit(raw, code));
    }
}
