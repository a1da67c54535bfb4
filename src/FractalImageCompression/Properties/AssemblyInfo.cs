using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("FractalImageCompression")]
[assembly: AssemblyProduct("FractalImageCompression")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("FractalImageCompression.Tests")]
