/*
 * Checks the rules every sort comparer shares. Each must order a lower and a higher sample
 * correctly in both directions, put empty values first when ascending and last when descending,
 * and treat empty and null as equal. With SortOrder None every pair compares equal, and values
 * that fail to parse also compare equal.
 */
using System;
using Vector.LANLAREL.CommonControls.Collections;
using Xunit;
using SortOrder = Vector.LANLAREL.CommonControls.Collections.SortOrder;
using StringComparer = Vector.LANLAREL.CommonControls.Collections.StringComparer;

namespace CommonControls.Tests
{
    public class ComparerTests
    {
        /// <summary>
        /// The last two rows show that the part before the colon is compared as a number: 5:3 sorts
        /// before 10:0, which text order would reverse.
        /// </summary>
        [Theory]
        [InlineData(typeof(StringComparer), "a", "b")]
        [InlineData(typeof(DateComparer), "2 Jan 2020", "1 Feb 2020")]
        [InlineData(typeof(NumericComparer), "9", "10")]
        [InlineData(typeof(GermanPostalCodeCityByCityComparer), "99999 Aachen", "10115 Berlin")]
        [InlineData(typeof(GermanPostalCodeCityByPostalCodeComparer), "10115 Essen", "80331 Aachen")]
        [InlineData(typeof(ByteBitPositionComparer), "5:1", "5:3")]
        [InlineData(typeof(ByteBitPositionComparer), "5:3", "10:0")]
        public void OrdersBothWaysWithEmptyValuesAtTheStart(Type type, string lower, string higher)
        {
            // Needs a public parameterless constructor on each comparer type.
            ISortComparer comparer = (ISortComparer)Activator.CreateInstance(type);

            comparer.SortOrder = SortOrder.Ascending;
            Assert.True(comparer.Compare(lower, higher) < 0);
            Assert.True(comparer.Compare(higher, lower) > 0);
            Assert.True(comparer.Compare("", lower) < 0);
            Assert.Equal(0, comparer.Compare("", null));

            comparer.SortOrder = SortOrder.Descending;
            Assert.True(comparer.Compare(lower, higher) > 0);
            Assert.True(comparer.Compare("", lower) > 0);
            Assert.True(comparer.Compare(lower, "") < 0);

            comparer.SortOrder = SortOrder.None;
            Assert.Equal(0, comparer.Compare(lower, higher));
        }

        [Fact]
        public void ValuesThatDoNotParseCompareEqual()
        {
            Assert.Equal(0, new NumericComparer().Compare("ten", "9"));
            Assert.Equal(0, new DateComparer().Compare("someday", "1 Feb 2020"));
        }
    }
}
