/*
 * Holds WPF value converters that can be used in bindings, plus an enum of sections and a COM
 * interface declaration for shortcut files. MarkupConverter returns itself from ProvideValue, so a
 * derived converter can be written inline in a binding. It routes the IValueConverter calls to
 * abstract protected methods and turns any exception into DependencyProperty.UnsetValue.
 * RectangleHeightToRadiusConverter builds on it, halves a height to get a corner radius, and hands
 * out one shared instance. ThicknessToDoubleConverter stands alone and picks one side of a
 * Thickness, chosen by the binding parameter or by its own property.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PELRETEC.Converters {
    /// <summary>
    /// The return-type attribute tells XAML tooling that this extension yields an IValueConverter,
    /// which here is the object itself.
    /// </summary>
    [MarkupExtensionReturnType( typeof( IValueConverter ) )]
    public abstract class MarkupConverter : MarkupExtension, IValueConverter {
        #region Markup stuff
        /// <summary>
        /// Returning this lets a derived converter be written as a markup extension inside a
        /// Binding without declaring a resource first. Each use creates its own instance unless a
        /// subclass overrides this method.
        /// </summary>
        public override object ProvideValue( System.IServiceProvider serviceProvider ) => this;
        #endregion

        #region IValueConverter members
        /// <summary>
        /// Subclasses implement the conversion here and may throw, since the explicit interface
        /// members below catch every exception.
        /// </summary>
        protected abstract object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture );
        protected abstract object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture );

        /// <summary>
        /// Any exception from the subclass is swallowed and reported as UnsetValue. The binding
        /// then falls back to its FallbackValue or the target's default instead of failing.
        /// </summary>
        object IValueConverter.Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            try {
                return this.Convert( value, targetType, parameter, culture );
            } catch {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// Uses the same catch-all as Convert, for the target-to-source direction.
        /// </summary>
        object IValueConverter.ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            try {
                return this.ConvertBack( value, targetType, parameter, culture );
            } catch {
                return DependencyProperty.UnsetValue;
            }
        }
        #endregion
    }
}

namespace PELRETEC.Converters
{ 
    [ValueConversion( typeof( double ), typeof( double ) )]
    [MarkupExtensionReturnType ( typeof ( RectangleHeightToRadiusConverter ))]
    public class RectangleHeightToRadiusConverter : MarkupConverter {
        /// <summary>
        /// A single cached instance is shared by every XAML use. It is created on the first
        /// ProvideValue call and never reset.
        /// </summary>
        private static RectangleHeightToRadiusConverter _instance;

        public override object ProvideValue( IServiceProvider serviceProvider ) {
            return _instance ?? ( _instance = new RectangleHeightToRadiusConverter() );
        }

        #region IValueConvert-Methods
        protected override object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            // A boxed double is halved, and null or any other type becomes 0. Example: a height of
            // 40 gives a radius of 20, so the short ends of the rectangle become semicircles.
            return ( value as double? ?? 0.0 ) / 2;
        }
        protected override object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            // A radius is not mapped back to a height, so the binding gets no value in this
            // direction.
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}

namespace PELRETEC.Converters {
    /// <summary>
    /// None is the default value, so a converter whose side is never set yields 0.
    /// </summary>
    public enum ThicknessSideType {
        None,
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>
    /// This converter implements IValueConverter directly, so its exceptions are not caught and it
    /// cannot be written as a markup extension.
    /// </summary>
    [ValueConversion( typeof( Thickness ), typeof( double ), ParameterType = typeof( ThicknessSideType ) )]
    public class ThicknessToDoubleConverter : IValueConverter {

        /// <summary>
        /// This side is used when the binding passes no ThicknessSideType parameter. A string
        /// ConverterParameter such as "Left" is not a ThicknessSideType, so it is ignored in favour
        /// of this property.
        /// </summary>
        public ThicknessSideType TakeThicknessSide { get; set; }

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            if ( value is Thickness ) {
                // A ThicknessSideType parameter wins over this property for this call only.
                var side = parameter is ThicknessSideType ? (ThicknessSideType)parameter : TakeThicknessSide;

                var thickness = (Thickness)value;
                // Example: Thickness(1,2,3,4) with side Right returns 3.0, and with None it
                // returns 0.0.
                switch ( side ) {
                    case ThicknessSideType.Left:
                        return thickness.Left;
                    case ThicknessSideType.Top:
                        return thickness.Top;
                    case ThicknessSideType.Right:
                        return thickness.Right;
                    case ThicknessSideType.Bottom:
                        return thickness.Bottom;
                    default:
                        return 0.0;
                }
            }
            // Input that is not a Thickness, including null, gives 0 rather than an error.
            return 0.0;
        }
        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return DependencyProperty.UnsetValue;
        }

    }
}


namespace LocalPolicy
{
	/// <summary>
	/// Root is the first member, so it is the default value of this enum.
	/// </summary>
	public enum GroupPolicySection
	{
		Root,
		User,
		Machine
	}
}
namespace IWshRuntimeLibrary
{
	/// <summary>Provides the members of the IWshShortcut Interface, allows for the creation and manipulation of Windows shortcut files.</summary>
	[ComImport, TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), DefaultMember("FullName")]
	public interface IWshShortcut
	{
		/// <summary>Returns a <see cref="T:System.String" /> representing the fully qualified path to the shortcut.</summary>
		[DispId(0)]
		string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>Gets and sets the arguments used when the object referred to by the shortcut is actually launched.</summary>
		[DispId(1000)]
		string Arguments { [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
		/// <summary>Gets and sets the shortcut description.</summary>
		[DispId(1001)]
		string Description { [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
		/// <summary>Gets and sets the shortcut hotkey.</summary>
		[DispId(1002)]
		string Hotkey { [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
		/// <summary>Gets and sets the path to the file or folder to be opened.</summary>
		[DispId(1005)]
		string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
		/// <summary>Saves a shortcut to a file. </summary>
		[DispId(2001)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Save();
	}
}
