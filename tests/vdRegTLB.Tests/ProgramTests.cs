using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace vdRegTLB.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void VersionIsTheStandardOne()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "vdRegTLB.exe");
            Assert.Equal(new Version(6, 1, 6015, 0), AssemblyName.GetAssemblyName(exe).Version);
            Assert.Equal("6.1.6015.0", FileVersionInfo.GetVersionInfo(exe).FileVersion);
        }
    }
}
