using System.Windows;

// Themes/Generic.xaml in this assembly holds the default style of ColorSlider.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
