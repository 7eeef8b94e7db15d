// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
