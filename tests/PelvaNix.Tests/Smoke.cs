using Xunit;

namespace PelvaNix.Tests
{
    public class BuildTests
    {
        [Fact]
        public void ProjectAssemblyLoads()
        {
            Assert.Equal("PelvaNix", typeof(Unity.IL2CPP.CompilerServices.Option).Assembly.GetName().Name);
        }
    }
}
