// Stand-in for MahApps.Metro.IconPacks (not served by the registries here): the icon control with
// its Kind property and the icon kinds that the program uses. It draws a blank placeholder box.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        CheckCircleSolid,
        ClockSolid,
        EyeRegular,
        EyeSlashRegular,
        EyeSlashSolid,
        EyeSolid,
        FileRegular,
        FolderOpenRegular,
        SyncAltSolid,
        TimesCircleSolid
    }

    public class PackIconFontAwesome : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconFontAwesomeKind), typeof(PackIconFontAwesome));

        public PackIconFontAwesomeKind Kind
        {
            get => (PackIconFontAwesomeKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public PackIconFontAwesome()
        {
            var box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            box.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            Template = new ControlTemplate(typeof(PackIconFontAwesome)) { VisualTree = box };
            Width = 16;
            Height = 16;
        }
    }
}
