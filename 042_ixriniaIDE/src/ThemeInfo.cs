using System.Windows;

// The IDE's own controls (application graph) take their default looks from Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
