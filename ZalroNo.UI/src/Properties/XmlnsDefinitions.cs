using System.Windows.Markup;

// The URI the Section program's markup names this library's controls by.
[assembly: XmlnsDefinition("http://schemas.zalrono.com/UI", "ZalroNo.UI.Controls")]
[assembly: XmlnsPrefix("http://schemas.zalrono.com/UI", "ui")]
