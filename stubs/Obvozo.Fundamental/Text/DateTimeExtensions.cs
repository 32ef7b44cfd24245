// Stand-in for Obvozo.Fundamental (no registry serves it): date and time text helpers.
namespace Obvozo.Fundamental.Text
{
    public static class DateTimeExtensions
    {
        public static string ToShortDateTimeString(this DateTime dateTime, string separator) =>
            dateTime.ToShortDateString() + separator + dateTime.ToShortTimeString();
    }
}
