using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DemoExplorer.Tests")]
