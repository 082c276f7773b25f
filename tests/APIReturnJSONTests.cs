/*
 * Checks APIReturnJSON.interpret on two answers. One carries an Exception object with FromVersion
 * and ToVersion and must throw a VersionException holding both strings unchanged. The other is a
 * plain response and must return without throwing.
 */
using com.selmelin;
using Xunit;

namespace GaltaNor.Tests
{
    public class APIReturnJSONTests
    {
        [Fact]
        public void VersionAnswerThrowsWithBothVersions()
        {
            var vex = Assert.Throws<VersionException>(() =>
                APIReturnJSON.interpret("{\"Exception\":{\"FromVersion\":\"1.0.0.0\",\"ToVersion\":\"1.2.0.0\"}}"));
            Assert.Equal("1.0.0.0", vex.FromVersion);
            Assert.Equal("1.2.0.0", vex.ToVersion);
        }

        [Fact]
        public void PlainAnswerPasses()
        {
            APIReturnJSON.interpret("{\"response\":\"ok\"}");
        }
    }
}
