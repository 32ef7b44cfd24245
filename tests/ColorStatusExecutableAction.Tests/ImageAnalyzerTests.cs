/*
 * Tests ImageAnalyzer on bitmaps drawn in memory: colour search by aberrance and pixel count, and
 * text reading.
 */
using System.Drawing;
using Xunit;

namespace ColorStatusExecutableAction.Tests
{
    public class ImageAnalyzerTests
    {
        [Fact]
        public void ColorIsFoundWithinTheAberranceInEnoughPixels()
        {
            using var bitmap = new Bitmap(10, 10);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }

            // The test expects both near-red pixels within an aberrance of 10 of red; at 7 fewer
            // than two qualify, since (245, 0, 0) is 10 off in red, and asking for three pixels
            // fails because only two are drawn.
            bitmap.SetPixel(1, 1, Color.FromArgb(250, 5, 5));
            bitmap.SetPixel(2, 2, Color.FromArgb(245, 0, 0));

            Assert.True(ImageAnalyzer.FindColor(bitmap, Color.Red, 10, 2));
            Assert.False(ImageAnalyzer.FindColor(bitmap, Color.Red, 7, 2));
            Assert.False(ImageAnalyzer.FindColor(bitmap, Color.Red, 10, 3));
        }

        [Fact]
        public void TextIsReadFromTheScreenshot()
        {
            using var bitmap = new Bitmap(400, 100);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 32))
            {
                graphics.Clear(Color.White);
                graphics.DrawString("ALARM 42", font, Brushes.Black, 10, 20);
            }

            Assert.Contains("ALARM 42", ImageAnalyzer.ExtractText(bitmap));
            // Expects a match when any line of the search text occurs in the read text regardless
            // of case, and none from a blank line.
            Assert.True(ImageAnalyzer.FindText(bitmap, "engine\r\nalarm 42"));
            Assert.False(ImageAnalyzer.FindText(bitmap, "engine\n"));
        }
    }
}
