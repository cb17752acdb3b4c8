/*
 * Tests run the built program under Mono, each test in its own temporary folder that holds the
 * exe, liboleaut32.so, the two type libraries and a file that is not a type library. xUnit makes a
 * new instance per test, so no registry state is shared, and Dispose deletes the folder. Run
 * passes the registry path through OLEAUT32_REGISTRY and returns what the program printed.
 * Registry reads back the written lines, and Line builds an expected line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace vdRegTLB.Tests
{
    /// <summary>
    /// Runs the built vdRegTLB.exe under Mono in a fresh folder beside the oleaut32.dll stand-in
    /// and the type libraries of data/, with the stand-in's registry file in that folder.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Each key is a tab-separated GUID, version, locale and number, which begins an expected
        /// registry line.
        /// </summary>
        const string One = "{6A5B3C2D-1E0F-4A9B-8C7D-112233445566}\t1.2\t1033\t3\t";
        const string Two = "{0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0}\t2.7\t1031\t1\t";

        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        string RegistryFile => Path.Combine(folder, "registry");

        public ProgramTests()
        {
            // Path.GetFileName copies data/one.tlb as one.tlb, so tests name every library by its
            // bare file name.
            foreach (string name in new[] { "vdRegTLB.exe", "liboleaut32.so", "data/one.tlb", "data/two.tlb" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(folder, Path.GetFileName(name)));
            // This file exists but holds no type library, so it fails for a different reason than
            // missing.tlb.
            File.WriteAllText(Path.Combine(folder, "bad.tlb"), "not a type library");
        }

        public void Dispose() => Directory.Delete(folder, true);

        string Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(folder, "vdRegTLB.exe"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            start.Environment["OLEAUT32_REGISTRY"] = RegistryFile;
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so a child that fills the pipe buffer
                // cannot block both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// A registry file that was never written counts as empty.
        /// </summary>
        string[] Registry() => File.Exists(RegistryFile) ? File.ReadAllLines(RegistryFile) : new string[0];

        /// <summary>
        /// For example, Line(One, "one.tlb") gives One, then folder/one.tlb, a tab, and the folder.
        /// </summary>
        string Line(string key, string tlb) => key + Path.Combine(folder, tlb) + "\t" + folder;

        [Fact]
        public void VersionIsTheStandardOne()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "vdRegTLB.exe");
            Assert.Equal(new Version(6, 1, 6015, 0), AssemblyName.GetAssemblyName(exe).Version);
            Assert.Equal("6.1.6015.0", FileVersionInfo.GetVersionInfo(exe).FileVersion);
        }

        [Fact]
        public void RegistersAndUnregistersInAnyLetterCase()
        {
            Assert.Equal("\nSucceed.", Run("-r", "one.tlb"));
            Assert.Equal("\nSucceed.", Run("-R", "two.tlb"));
            Assert.Equal(new[] { Line(One, "one.tlb"), Line(Two, "two.tlb") }, Registry());

            Assert.Equal("\nSucceed.", Run("-u", "one.tlb"));
            Assert.Equal(new[] { Line(Two, "two.tlb") }, Registry());
            Assert.Equal("\nSucceed.", Run("-U", "two.tlb"));
            Assert.Empty(Registry());
        }

        [Theory]
        [InlineData("-r", "missing.tlb")]
        [InlineData("-r", "bad.tlb")]
        [InlineData("-u", "one.tlb")]
        public void FailsWhereNothingCanBeDone(string option, string tlb)
        {
            // In a fresh folder nothing is registered yet, so "-u one.tlb" has nothing to remove.
            Assert.Equal("\nFailed.", Run(option, tlb));
            Assert.Empty(Registry());
        }

        [Theory]
        [InlineData()]
        [InlineData("-r")]
        [InlineData("-r", "one.tlb", "two.tlb")]
        [InlineData("-r", " ")]
        [InlineData("-r", "one.idl")]
        [InlineData("-x", "one.tlb")]
        public void BadArgumentsEndSilently(params string[] args)
        {
            // These cases are no arguments, a missing file, an extra file, a blank name, a
            // non-.tlb file and an unknown option.
            Assert.Equal("", Run(args));
            Assert.Empty(Registry());
        }
    }
}
