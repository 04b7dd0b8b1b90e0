using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("IxneRix")]
[assembly: AssemblyProduct("IxneRix")]
[assembly: ComVisible(false)]

// Themes/Generic.xaml in this assembly holds GuideTopChrome's default template.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

[assembly: AssemblyVersion("1.2.5.0")]
[assembly: AssemblyFileVersion("1.2.5.0")]
