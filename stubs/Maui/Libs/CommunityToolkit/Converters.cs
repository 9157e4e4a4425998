// Stand-in for CommunityToolkit.Maui (headless, see README): the converters the app uses.
using System.Collections;
using System.Globalization;

namespace CommunityToolkit.Maui.Converters
{
    public class IsListNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IEnumerable list && list.GetEnumerator().MoveNext();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
