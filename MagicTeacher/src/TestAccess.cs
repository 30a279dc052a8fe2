// The tests reach the stores and requests below the views, which are internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MagicTeacher.Tests")]
