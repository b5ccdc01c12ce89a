/*
 * Turns a boolean binding value into a foreground brush. False gives the application resource
 * named PhoneDisabledBrush, and true gives a new white solid brush. Conversion works one way only,
 * and converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Fensalix.App;
namespace Fensalix.App.Framework.Converters {
    public class GroupToForegroundBrushValueConverter : IValueConverter {
       
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Unboxing throws if the value is null or not a bool.
            var isEnabled = (bool)value;
            if (!isEnabled) {
                return Application.Current.Resources["PhoneDisabledBrush"];
            }                  
            return new SolidColorBrush(Colors.White); 
        }       
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }        
    }
}
