using System.Runtime.CompilerServices;

// The My Resources classes are internal; the test project reaches them through this.
[assembly: InternalsVisibleTo("MagicTeacher.Tests")]
