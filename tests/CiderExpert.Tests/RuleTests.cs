/*
 * Checks the mappings that the data layer's calls and pages rely on. HTTP failures, given either
 * as exception text or as a response status, map to return codes. An image fetch that gets an
 * error status must fail. Service URLs are built from an environment variable, and the cider enums
 * convert to and from text and display order. The URL test sets the variable and puts the old
 * value back in finally, so later tests keep the configured service.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using Xunit;

namespace CiderExpert.Tests
{
    // Rules under every service call and every cider page: return codes, URLs, enum texts.
    public class RuleTests
    {
        [Theory]
        [InlineData("401 (Unauthorized)", CEReturnCode.Unauthorized)]
        [InlineData("409 (Conflict)", CEReturnCode.Conflict)]
        [InlineData("410 (Gone)", CEReturnCode.Gone)]
        [InlineData("400 (Bad Request)", CEReturnCode.BadServerRequest)]
        [InlineData("502 (Bad Gateway)", CEReturnCode.NetworkTimeout)]
        [InlineData("500 (Internal Server Error)", CEReturnCode.Failure)]
        public void ReturnCodes_FollowTheHttpStatus(string message, CEReturnCode expected)
        {
            Assert.Equal(expected, CEReturnUtils.ExceptionToReturnCode(new HttpRequestException(message)));
            // The status is the first three characters of the exception text, so "409 (Conflict)"
            // gives 409 and both mappings see the same code for each row.
            var status = (HttpStatusCode)int.Parse(message.Substring(0, 3));
            Assert.Equal(expected, CEReturnUtils.HttpResponseToReturnCode(new HttpResponseMessage(status)));
            // Runs for every row: a cancelled task counts as a network timeout whatever the
            // status.
            Assert.Equal(CEReturnCode.NetworkTimeout, CEReturnUtils.ExceptionToReturnCode(new TaskCanceledException()));
        }

        [Fact]
        public async Task Images_AnErrorStatusIsAFailure()
        {
            // The service answers this image path with an error status, and the result must report
            // failure.
            var image = await new CEHttpClient(new CalleVo.Infrastructure.NetworkingHelper()).GetImage(ConsoleApp.Service.Value.Url + "images/none.jpg", "dana");
            Assert.False(image.Succeeded);
        }

        [Fact]
        public void Urls_StartAtTheConfiguredServiceAndTakeTheirQueries()
        {
            var saved = Environment.GetEnvironmentVariable("CIDEREXPERT_API");
            try
            {
                Environment.SetEnvironmentVariable("CIDEREXPERT_API", "http://Cider.example:9000");
                // The variable's host comes back lower-cased, with a trailing slash added.
                Assert.Equal("http://cider.example:9000/", NetworkConstants.UrlBase);
                Assert.Equal("http://cider.example:9000/api/v1/cider", NetworkConstants.urlCiderList);
                Assert.StartsWith(NetworkConstants.UrlBase, NetworkConstants.urlCideryListUpdates);
                // Ending in "=" or "?" lets a caller append the argument or query string directly.
                Assert.EndsWith("=", NetworkConstants.urlCiderListUpdates);
                Assert.EndsWith("?", NetworkConstants.urlFetchLocations);
                // Neither URL prefixes the other, so a StartsWith check on the recent-activity URL
                // does not also catch the earlier-entries URL.
                Assert.False(NetworkConstants.urlPrevRecenActivity.StartsWith(NetworkConstants.urlRecentActivity));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CIDEREXPERT_API", saved);
            }
        }

        [Fact]
        public void EnumTexts_RoundTripAndListInDisplayOrder()
        {
            Assert.Equal(SweetnessKind.SemiSweet, EnumConverter.Sweetness.ToEnum(EnumConverter.Sweetness.ToString(SweetnessKind.SemiSweet)));
            Assert.Equal(GlutenKind.NoGluten, EnumConverter.Gluten.DisplayOrderToEnum(EnumConverter.Gluten.DisplayOrder(GlutenKind.NoGluten)));
            // Text that matches no value falls back to Unknown rather than throwing.
            Assert.Equal(OrganicKind.Unknown, EnumConverter.Organic.ToEnum("no such text"));
            // The string list keeps a fixed order, and entry 4 is checked by its text.
            Assert.Equal("Honey added", EnumConverter.Sweetener.GetStrings()[4]);
        }
    }
}
