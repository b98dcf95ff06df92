using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("WelreNix.InstallerWizard")]
[assembly: AssemblyProduct("WelreNix.InstallerWizard")]
[assembly: ComVisible(false)]

// Names the mutex that keeps the wizard to one instance (MainWindow.HasAnotherInstance).
[assembly: Guid("6f1b2c3d-8e4a-4b7f-9a21-3c5d7e9f0a14")]

// Major.Minor.Build is a key of Constants.CompatibleVersions and equals the main program's version.
[assembly: AssemblyVersion("9.3.0.0")]
[assembly: AssemblyFileVersion("9.3.0.0")]

[assembly: InternalsVisibleTo("LanreTor.Tests")]
