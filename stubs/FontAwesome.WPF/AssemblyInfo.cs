// Stand-in for FontAwesome.WPF: its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]
[assembly: XmlnsPrefix("http://schemas.fontawesome.io/icons/", "fa")]
