using System.Runtime.CompilerServices;

// The tests drive the internal view models of the screens.
[assembly: InternalsVisibleTo("LanreTor.Tests")]
