using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("FrontEnd.Tests")]
