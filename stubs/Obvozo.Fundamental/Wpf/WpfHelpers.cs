// Stand-in for Obvozo.Fundamental (no registry serves it): visual tree and colour helpers.
using System.Windows;

namespace Obvozo.Fundamental.Wpf
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// Every descendant of the given type, with its depth below the parent.
        /// </summary>
        public static IEnumerable<(T, int)> FindAllChildren<T>(DependencyObject parent, int depth = 1) where T : DependencyObject
        {
            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return (found, depth);
                }

                foreach (var grandChild in FindAllChildren<T>(child, depth + 1))
                {
                    yield return grandChild;
                }
            }
        }
    }

    public static class ColorExtensions
    {
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color) =>
            System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
