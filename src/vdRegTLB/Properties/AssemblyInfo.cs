using System.Reflection;
using vdVersionInfo;

[assembly: AssemblyVersion(Constants.Standard)]
[assembly: AssemblyFileVersion(Constants.Standard)]
