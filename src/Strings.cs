using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorroTia
{
    public static class Strings
    {
        /// <summary>
        /// The program's icon, shipped as a resource (a blank placeholder image).
        /// </summary>
        public static ImageSource Icon()
            => new BitmapImage(new Uri("pack://application:,,,/TorroTia;component/Resources/icon.png"));
    }
}
