// Stand-in for Obvozo.Fundamental (no registry serves it): enumerable helpers.
namespace Obvozo.Fundamental.Collections
{
    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToList())
            {
                action(item);
            }
        }

        public static bool IsUnique<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var keys = new HashSet<TKey>();
            return source.All(i => keys.Add(keySelector(i)));
        }
    }
}
