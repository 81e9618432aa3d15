// XML namespace of ModernWpf (http://schemas.modernwpf.com/2019), one of the libraries this
// assembly stands in for. The taskbar icon's namespace (http://www.hardcodet.net/taskbar) is
// mapped by the served H.NotifyIcon.Wpf itself.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls.Primitives")]
