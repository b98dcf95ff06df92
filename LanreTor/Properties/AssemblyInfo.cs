using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ReasonDRManager")]
[assembly: AssemblyProduct("ReasonDRManager")]
[assembly: ComVisible(false)]

// Names the mutex that keeps the program to one instance (MainWindow.HasAnotherInstance).
[assembly: Guid("056518e5-0a27-4f56-b97b-eee18a2277c5")]

// Major.Minor.Build is a key of Constants.CompatibleVersions and the version the installer wizard expects.
[assembly: AssemblyVersion("9.3.0.0")]
[assembly: AssemblyFileVersion("9.3.0.0")]

// The tests drive the internal view models of the screens.
[assembly: InternalsVisibleTo("LanreTor.Tests")]
