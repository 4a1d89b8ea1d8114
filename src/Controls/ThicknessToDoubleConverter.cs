/*
 * Turns a Thickness into the double of one side, chosen by the converter parameter or else by
 * TakeThicknessSide; conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PELRETEC.Converters;

namespace PELRETEC.Controls
{
    [ValueConversion(typeof(Thickness), typeof(double), ParameterType = typeof(ThicknessSideType))]
    public class ThicknessToDoubleConverter : IValueConverter
    {
        public ThicknessSideType TakeThicknessSide
        {
            get; set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness)
            {
                Thickness baseThickness = (Thickness)value;

                if (parameter is ThicknessSideType)
                {
                    ThicknessSideType tempType = (ThicknessSideType)parameter;
                    // The parameter overwrites the property, so a shared instance keeps the last
                    // parameter's side for later calls that pass none.
                    TakeThicknessSide = tempType;
                }

                // For Thickness(1,2,3,4) and Right this returns 3; None and non-Thickness values
                // give 0.
                switch (TakeThicknessSide)
                {
                    case ThicknessSideType.None:
                        break;
                    case ThicknessSideType.Left: return baseThickness.Left;
                    case ThicknessSideType.Top: return baseThickness.Top;
                    case ThicknessSideType.Right: return baseThickness.Right;
                    case ThicknessSideType.Bottom: return baseThickness.Bottom;
                    default:
                        return 0d;
                }
            }
            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding to leave the source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
