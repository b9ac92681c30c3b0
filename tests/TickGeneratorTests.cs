/*
 * Tests the fixed-interval tick generator with minor ticks on an 800-pixel bottom axis. The tests
 * cover major and minor placement, label formatting, a range holding no major, and the tick cap.
 */
using System.Linq;
using LANLETIA.ViewModels;
using ScottPlot;
using Xunit;

namespace LANLETIA.Tests;

public class TickGeneratorTests
{
    private static Tick[] Ticks(NumericFixedIntervalWithMinor generator, double min, double max)
    {
        // Regenerate fills Ticks for the range; the paint and label style only feed measurement.
        generator.Regenerate(new CoordinateRange(min, max), Edge.Bottom, new PixelLength(800), Paint.NewDisposablePaint(), new LabelStyle());
        return generator.Ticks;
    }

    [Fact]
    public void MajorsFallOnTheIntervalWithMinorsBetween()
    {
        // Majors every 20 with 10 divisions each. The formatter halves the position, so the major
        // at 100 reads "50.0s".
        var generator = new NumericFixedIntervalWithMinor(20, 10) { LabelFormatter = p => $"{p * 0.5:F1}s" };

        Tick[] ticks = Ticks(generator, 0, 200);

        Tick[] majors = ticks.Where(t => t.IsMajor).ToArray();
        Assert.Equal(Enumerable.Range(0, 11).Select(i => i * 20.0), majors.Select(t => t.Position));
        Assert.Equal("50.0s", majors[5].Label);
        Tick[] minors = ticks.Where(t => !t.IsMajor).ToArray();
        // Ten gaps between the 11 majors, each split into 10 parts, give 9 minors per gap: 10 × 9
        // = 90.
        Assert.Equal(90, minors.Length);
        Assert.All(minors, t => Assert.True(t.Position > 0 && t.Position < 200 && t.Position % 20 != 0));
    }

    [Fact]
    public void RangeWithoutAMajorGetsOneInItsMiddle()
    {
        // No multiple of 20 lies in 3–7, so the single tick is a major at the midpoint, 5.
        Tick tick = Assert.Single(Ticks(new NumericFixedIntervalWithMinor(20, 10), 3, 7));
        Assert.Equal(5, tick.Position);
        Assert.True(tick.IsMajor);
    }

    [Fact]
    public void MaxTickCountCapsTheTicks()
    {
        var generator = new NumericFixedIntervalWithMinor(20, 10) { MaxTickCount = 15 };
        // Uncapped, 0–200 yields 11 + 90 = 101 ticks; the cap cuts that to 15.
        Assert.Equal(15, Ticks(generator, 0, 200).Length);
    }
}
