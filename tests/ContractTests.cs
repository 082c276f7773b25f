/*
 * Reads JSON into the AllCountries and AllOrgs data contracts through DataContractJsonSerializer.
 * The tests check that an absent Countries member leaves the list null, and that OrgID comes back
 * as the same string, leading zeros included.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using com.selmelin;
using Xunit;

namespace GaltaNor.Tests
{
    public class ContractTests
    {
        static T Read<T>(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
        }

        [Fact]
        public void MissingCountriesLeavesListNull()
        {
            Assert.Null(Read<AllCountries>("{}").Countries);
        }

        [Fact]
        public void OrgIdComesThroughAsSent()
        {
            var orgs = Read<AllOrgs>("{\"Orgs\":[{\"OrgName\":\"North\",\"OrgID\":\"007\"}]}");
            Assert.Equal("007", orgs.Orgs[0].OrgID);
        }
    }
}
