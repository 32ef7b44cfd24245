// Stand-in for Obvozo.Fundamental (no registry serves it): file name helpers.
namespace Obvozo.Fundamental.Io
{
    /// <summary>
    /// A file type for file dialogs, such as ("XML file", "xml").
    /// </summary>
    public record FileExtension(string Description, string Extension);

    public static class PathHelper
    {
        public static string RemoveInvalidFileNameChars(string fileName) =>
            string.Concat(fileName.Where(c => !System.IO.Path.GetInvalidFileNameChars().Contains(c)));
    }
}
