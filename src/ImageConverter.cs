/*
 * Binding converter that passes any non-null value through and substitutes a packaged no-cover
 * image for null, so cover art bindings always show something.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace myPlayer
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value != null)
                return value;
               return new BitmapImage(new Uri("/myPlayer;component/Images/no_cover.png", UriKind.Relative));

        }

        /// <summary>
        /// Returns the value unchanged, including the placeholder image.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
