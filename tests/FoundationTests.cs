using Xunit;
namespace Agilent.Cdf.Api.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
