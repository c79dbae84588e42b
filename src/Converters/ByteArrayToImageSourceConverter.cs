/*
 * Turns a byte array bound from a model into a Xamarin.Forms image source. Any other value gives
 * null, and converting back is not supported.
 */
namespace myOrder.Converters
{
    using System;
    using System.Globalization;
    using System.IO;
    using Xamarin.Forms;

    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            if (bytes == null)
            {
                return null;
            }

            // A new stream is made on each call, so the image can be loaded again.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
