using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.Utilities;
using Newtonsoft.Json;
using Xunit;

namespace Autodesk.Dorvanex.A360Client.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void EnumsAndLinksAreReadAsTheServiceWritesThem()
        {
            // Enum values in any case, dotted, or unknown.
            Assert.Equal(HubEdition.Personal, JsonConvert.DeserializeObject<Hub>("{\"edition\": \"PERSONAL\"}").Edition);
            Assert.Equal(HubEdition.Unknown, JsonConvert.DeserializeObject<Hub>("{\"edition\": \"gold\"}").Edition);
            Assert.Equal(MembershipType.Admin, JsonConvert.DeserializeObject<Membership>("{\"membershipType\": \"Autodesk.BIM360.Account.Admin\"}").MembershipType);

            // One link read as a list of one; no links at the path read as none.
            Assert.Equal("h", JsonConvert.DeserializeObject<Hub>("{\"links\": {\"link\": {\"href\": \"h\"}}}").Links[0].Href);
            Assert.Null(JsonConvert.DeserializeObject<Hub>("{\"links\": {}}").Links);

            // An array where one object is wanted reads as nothing rather than failing.
            Assert.Null(JsonConvert.DeserializeObject<Link>("[{\"href\": \"h\"}]", new A360JsonPathConverter<EmptyJsonPath>()));
        }
    }
}
