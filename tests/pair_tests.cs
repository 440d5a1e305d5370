/*
 * Checks that Pair compares both members by value and gives equal pairs equal hashes. It also
 * checks that null, a Pair of other type arguments and null members give false or a result without
 * throwing.
 */
using Xunit;

namespace bravevex.tests
{
    public class pair_tests
    {
        [Fact]
        public void equal_pairs_have_equal_hashes_and_nulls_compare()
        {
            Pair<string, int> a = new Pair<string, int>("x", 1);
            Assert.True(a.Equals(new Pair<string, int>("x", 1)));
            Assert.Equal(a.GetHashCode(), new Pair<string, int>("x", 1).GetHashCode());
            Assert.False(a.Equals(new Pair<string, int>("x", 2)));
            Assert.False(a.Equals(null));
            Assert.False(a.Equals(new Pair<int, int>(1, 1)));

            Pair<string, string> empty = new Pair<string, string>(null, null);
            Assert.True(empty.Equals(new Pair<string, string>(null, null)));
            Assert.False(empty.Equals(new Pair<string, string>("x", null)));
            Assert.False(new Pair<string, string>("x", null).Equals(empty));
            // A pair of two nulls is expected to hash to 0, so any change in how null members feed
            // the hash fails here.
            Assert.Equal(0, empty.GetHashCode());
        }
    }
}
