/*
 * ProgressionJsonHelper turns server JSON into a list of a data class.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class ProgressionJsonHelperTests
    {
        [Fact]
        public void ReadsAnArrayOfADataClass()
        {
            // The second object has no offerBaseId, so missing fields must not break reading the
            // rest.
            List<AccountOfferObj> offers = ProgressionJsonHelper.FromJsonArray<AccountOfferObj>(
                "[{\"id\":\"o1\",\"offerBaseId\":\"starter\",\"purchasedQuantity\":2},{\"id\":\"o2\",\"purchasedQuantity\":5}]");

            Assert.Equal(new[] { "o1", "o2" }, offers.ConvertAll(o => o.id));
            Assert.Equal("starter", offers[0].offerBaseId);
            Assert.Equal(5, offers[1].purchasedQuantity);
        }

        [Fact]
        public void ReadsOneObjectAsAListOfOne()
        {
            // A bare object that is not in an array is still accepted and wrapped in a list.
            List<AccountOfferObj> offers = ProgressionJsonHelper.FromJsonArray<AccountOfferObj>("{\"id\":\"o1\"}");

            Assert.Equal("o1", Assert.Single(offers).id);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("  null ")]
        [InlineData("[{\"id\":\"o1\",")]
        [InlineData("42")]
        public void GivesAnEmptyListForEmptyOrBrokenInput(string json)
        {
            Assert.Empty(ProgressionJsonHelper.FromJsonArray<AccountOfferObj>(json));
        }
    }
}
