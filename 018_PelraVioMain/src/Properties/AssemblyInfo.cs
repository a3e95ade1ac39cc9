using System.Reflection;

// App reads the product name and version (ApplicationBase.Info) for SoftEnv.Version, which the
// login log and the settings page show.
[assembly: AssemblyProduct("PelraVio")]
[assembly: AssemblyTitle("prirelor")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
