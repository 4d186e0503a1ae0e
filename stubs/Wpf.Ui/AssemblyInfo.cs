// Stand-in for the WPF-UI package, which is not served here.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsPrefix("http://schemas.lepo.co/wpfui/2022/xaml", "ui")]
