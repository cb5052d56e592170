/*
 * Unit tests for DPI scaling levels and for DisplayMode values built from a DevMode. The DPI tests
 * check how a step index maps to a percentage level, how a level steps down, and what unlisted
 * percentages return. The DisplayMode tests build each mode through the Mode helper. They then
 * check aspect ratio, friendly name, rotation, sort order and CopyFrom.
 */
using Framework.UI.Graphics;
using Framework.UI.UnifiedDisplayManager;
using Framework.UI.UnifiedDisplayManager.Structures;
using Xunit;

namespace FrontEnd.Tests
{
    public class DpiTests
    {
        [Fact]
        public void MapTurnsAStepIndexIntoAPercentage()
        {
            // Assert.Same checks identity, so step 0 must return the shared DPI_100 instance and
            // not an equal copy; step 2 is 150 and the last step, Count - 1, is 500.
            Assert.Same(DPI.DPI_100, DPI.Map(0));
            Assert.Equal(150u, DPI.Map(2).Value);
            Assert.Equal(500u, DPI.Map(DPI.Count - 1).Value);
        }

        [Fact]
        public void ScaleBackOnceStepsDownAndStopsAtTheFirstLevel()
        {
            Assert.Same(DPI.DPI_125, DPI.ScaleBackOnce(DPI.DPI_150));
            // At the lowest level ScaleBackOnce returns that same level instead of going below it.
            Assert.Same(DPI.DPI_100, DPI.ScaleBackOnce(DPI.DPI_100));
        }

        [Fact]
        public void UnlistedValuesGiveNullOrOneHundred()
        {
            // 350 is not a listed level: DPIFromUINT gives null, while DPIFromDPI_SCALING_INFO
            // falls back to DPI_100 for the same value.
            Assert.Null(DPI.DPIFromUINT(350));
            Assert.Same(DPI.DPI_175, DPI.DPIFromDPI_SCALING_INFO(new DPI_SCALING_INFO(current: 175)));
            Assert.Same(DPI.DPI_100, DPI.DPIFromDPI_SCALING_INFO(new DPI_SCALING_INFO(current: 350)));
        }
    }

    public class DisplayModeTests
    {
        /// <summary>
        /// Starts from DevMode.Empty and sets only size, orientation, colour depth and refresh
        /// rate, with defaults of 32 bits and 60 Hz, so each test varies one field against an
        /// otherwise equal mode.
        /// </summary>
        private static DisplayMode Mode(int width, int height, DisplayOrientation orientation = DisplayOrientation.Default, int bits = 32, int frequency = 60)
        {
            DevMode devMode = DevMode.Empty;
            devMode.dmPelsWidth = width;
            devMode.dmPelsHeight = height;
            devMode.dmDisplayOrientation = (int)orientation;
            devMode.dmBitsPerPel = bits;
            devMode.dmDisplayFrequency = frequency;
            return DisplayMode.Create(devMode, "\\\\.\\DISPLAY1");
        }

        [Fact]
        public void AspectRatioAndFriendlyName()
        {
            DisplayMode hd = Mode(1920, 1080);
            Assert.Equal(16, hd.AspectRatioX);
            Assert.Equal(9, hd.AspectRatioY);
            Assert.Equal("1920x1080, 16:9", hd.FriendlyName);
            // 1920x1080 gets the ", 16:9" suffix, while 1280x1024 gets a name with no ratio
            // suffix.
            Assert.Equal("1280x1024", Mode(1280, 1024).FriendlyName);
        }

        [Fact]
        public void PortraitModeSwapsWidthAndHeight()
        {
            // With Rotated_90, Width and Height report the swapped values, and the friendly name
            // follows them with no ratio suffix.
            DisplayMode portrait = Mode(1920, 1080, DisplayOrientation.Rotated_90);
            Assert.Equal(1080, portrait.Width);
            Assert.Equal(1920, portrait.Height);
            Assert.Equal("1080x1920", portrait.FriendlyName);
        }

        [Fact]
        public void SortComparerOrdersByWidthHeightFormatAndFrequency()
        {
            // Width decides first, so 1280x1080 sorts before 1920x720 although its height is
            // larger. Height, bits per pixel (16 before 32) and frequency (30 before 60) then
            // break ties in that order, and ReverseSortComparer flips the sign.
            Assert.True(DisplayMode.SortComparer(Mode(1280, 1080), Mode(1920, 720)) < 0);
            Assert.True(DisplayMode.SortComparer(Mode(1920, 1200), Mode(1920, 1080)) > 0);
            Assert.True(DisplayMode.SortComparer(Mode(1920, 1080, bits: 16), Mode(1920, 1080)) < 0);
            Assert.True(DisplayMode.SortComparer(Mode(1920, 1080, frequency: 30), Mode(1920, 1080)) < 0);
            Assert.Equal(0, DisplayMode.SortComparer(Mode(1920, 1080), Mode(1920, 1080)));
            Assert.True(DisplayMode.ReverseSortComparer(Mode(1280, 720), Mode(1920, 1080)) > 0);
        }

        [Fact]
        public void CopyFromTakesTheOtherModesSize()
        {
            DisplayMode mode = Mode(1280, 720);
            DisplayMode other = Mode(1920, 1200);
            // After CopyFrom the friendly name is recomputed from the copied size, giving "16:10"
            // for 1920x1200.
            mode.CopyFrom(ref other);
            Assert.Equal(1920, mode.Width);
            Assert.Equal(1200, mode.Height);
            Assert.Equal("1920x1200, 16:10", mode.FriendlyName);
        }
    }
}
