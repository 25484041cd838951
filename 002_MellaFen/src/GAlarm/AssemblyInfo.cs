using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Popup.Tests")]
