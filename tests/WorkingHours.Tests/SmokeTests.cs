using WorkingHours.Services;
using Xunit;

namespace WorkingHours.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Builds()
        {
            Assert.Equal(10, AppSettings.minimumTimeBetweenEvents);
        }
    }
}
