/*
 * Tests how OBSARIXSize converts one paper size between millimetres, inches, hundredths of an
 * inch, points and pixels, and how BravaRaSettings turns the shared user settings into paper size,
 * margins and page scaling. The settings tests write Settings.Default and then read through one
 * BravaRaSettings instance, expecting each read to reflect the values just written.
 */
using BravaRa.Properties;
using Spire.Pdf.Print;
using Xunit;

namespace BravaRa.Tests
{
    public class SizeAndSettingsTests
    {
        [Fact]
        public void MillimetresGiveInchesHundredthsPointsAndPixels()
        {
            // Whole-unit values are cut down, not rounded: 297 mm is 841.7 pt, expected as 841.
            OBSARIXSize size = new OBSARIXSize(210, 297);
            Assert.Equal(OBSARIXSize.PaperType.Custom, size.paperType);
            Assert.Equal(8.27f, size.inchWidth);
            Assert.Equal(827, size.inch100Width);
            Assert.Equal(595, size.ptWidth);
            Assert.Equal(793, size.pxWidth);
            Assert.Equal(841, size.ptHeight);
            Assert.False(size.isWide);
        }

        [Fact]
        public void PointsAndHundredthsDecideWideness()
        {
            // 842 x 595 pt is wider than tall, so isWide; 842 / 72 = 11.69 in, giving 1169
            // hundredths.
            OBSARIXSize points = new OBSARIXSize().pt(842, 595);
            Assert.True(points.isWide);
            Assert.Equal(1169, points.inch100Width);
            OBSARIXSize hundredths = new OBSARIXSize().inch100(827, 1169);
            Assert.False(hundredths.isWide);
            Assert.Equal(595, hundredths.ptWidth);
        }

        [Fact]
        public void UnknownPaperTypeNamesFallBackToCustom()
        {
            Assert.Equal(OBSARIXSize.PaperType.A3, OBSARIXSize.GetPaperType("A3"));
            // Name matching is case-sensitive: "a4" and null both fall back to Custom.
            Assert.Equal(OBSARIXSize.PaperType.Custom, OBSARIXSize.GetPaperType("a4"));
            Assert.Equal(OBSARIXSize.PaperType.Custom, OBSARIXSize.GetPaperType(null));
        }

        [Fact]
        public void SettingsGivePresetOrCustomPaperAndMargins()
        {
            BravaRaSettings settings = new BravaRaSettings();
            Settings.Default.PaperType = "Continuous2Parts";
            // The Continuous2Parts preset is 203.2 mm (8 in) wide and expected to count as wide.
            Assert.Equal(203.2f, settings.PaperSize.mmWidth);
            Assert.True(settings.PaperSize.isWide);
            Settings.Default.PaperType = "Custom";
            Settings.Default.PaperWidth = 80;
            Settings.Default.PaperHeight = 200;
            Assert.Equal(80, settings.PaperSize.mmWidth);
            Assert.Equal(200, settings.PaperSize.mmHeight);
            // 25.4 mm is one inch, so 100 hundredths; 12.7 mm gives 50.
            Settings.Default.PaperMarginWidth = 25.4f;
            Settings.Default.PaperMarginHeight = 12.7f;
            Assert.Equal(100, settings.PaperMargin.inch100Width);
            Assert.Equal(50, settings.PaperMargin.inch100Height);
        }

        [Fact]
        public void SettingsScalingTakesListKeysAndElseActualSize()
        {
            BravaRaSettings settings = new BravaRaSettings();
            Settings.Default.PageScaling = "ShrinkToMargin";
            Assert.Equal(PdfSinglePageScalingMode.ShrinkToMargin, settings.GetPageScaling());
            // "Zoom" is not a listed scaling key, so ActualSize is returned.
            Settings.Default.PageScaling = "Zoom";
            Assert.Equal(PdfSinglePageScalingMode.ActualSize, settings.GetPageScaling());
        }
    }
}
