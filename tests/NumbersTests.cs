/*
 * Numbers: how option values are written and read back in a unit, and the whole-number rounding.
 */
using SuperBoplBattle;
using Xunit;

namespace SuperBoplBattle.Tests
{
    public class NumbersTests
    {
        [Fact]
        public void TextAndReadRoundTripInTheUnit()
        {
            // A value is written divided by its unit, so 0.25 in hundredths reads 25, and signed
            // puts a plus before this positive value.
            Assert.Equal("25", Numbers.text(0.25, 0.01));
            Assert.Equal("+1.5", Numbers.signed(1.5, 1));
            // Surrounding spaces, a comma as the decimal point and a trailing x are accepted, and
            // the number is then multiplied by the unit: 1.5 × 0.01 = 0.015.
            Assert.True(Numbers.read(" 1,5x ", 0.01, out double value));
            Assert.Equal(0.015, value, 10);
            Assert.False(Numbers.read("fast", 1, out _));
            Assert.False(Numbers.read(null, 1, out _));
        }

        [Fact]
        public void WholeRoundsAwayFromZeroAndClamps()
        {
            // Midpoints round away from zero, so 2.5 gives 3 and -2.5 gives -3.
            Assert.Equal(3, Numbers.whole(2.5));
            Assert.Equal(-3, Numbers.whole(-2.5));
            Assert.Equal(int.MaxValue, Numbers.whole(double.PositiveInfinity));
            Assert.Equal(0, Numbers.whole(double.NaN));
        }
    }
}
