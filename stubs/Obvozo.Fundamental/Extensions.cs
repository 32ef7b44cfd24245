// Stand-in for Obvozo.Fundamental (no registry serves it): string, exception and wait handle helpers.
namespace Obvozo.Fundamental
{
    public static class StringHelper
    {
        public static string JoinNonEmpty(string separator, IEnumerable<string> values) =>
            string.Join(separator, values.Where(v => !string.IsNullOrEmpty(v)));
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions, outermost first.
        /// </summary>
        public static string UnfoldMessages(this Exception exception, string separator)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }

            return string.Join(separator, messages);
        }
    }

    public static class WaitHandleExtensions
    {
        public static Task WaitOneAsync(this WaitHandle waitHandle)
        {
            var completion = new TaskCompletionSource();
            var registration = ThreadPool.RegisterWaitForSingleObject(waitHandle, (s, timedOut) => completion.TrySetResult(), null, Timeout.Infinite, true);
            return completion.Task.ContinueWith(t => registration.Unregister(null), TaskScheduler.Default);
        }
    }
}
