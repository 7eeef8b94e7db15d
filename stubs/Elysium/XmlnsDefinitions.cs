// Stand-in for the Elysium package (not served here), with only the members the program uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.codeplex.com/elysium", "Elysium.Controls")]
