using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TafApp.Tests")]
