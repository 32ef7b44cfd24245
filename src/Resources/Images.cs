/*
 * The program's images, kept as resources of the assembly.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorStatusExecutableAction.Resources
{
    public static class Images
    {
        public static ImageSource Logo { get; } = new BitmapImage(new Uri("pack://application:,,,/Resources/Logo.png"));
    }
}
