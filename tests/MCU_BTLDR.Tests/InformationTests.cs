using Xunit;

namespace MCU_BTLDR.Tests
{
    public class InformationTests
    {
        [Fact]
        public void fVersion_GivesNameAndVersion()
        {
            // The project file sets no version, so the assembly's is 1.0.0.0
            Assert.Equal("MCU_BTLDR_V1.0.0.0", new Information().fVersion());
        }
    }
}
