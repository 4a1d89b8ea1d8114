/*
 * Watches a property of another DependencyObject by binding it one-way into its own Value
 * property. Value's change callback then raises ValueChanged with the watched object as sender.
 * The watched object is kept in a weak reference, so PropertySource turns null once that object is
 * collected. RaiseValueChanged can silence the event while Value keeps tracking, and Dispose
 * removes the binding to end the watch.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace PELRETEC.Controls
{
    /// <summary>
    /// This class allows delegates to be added for when a certain
    /// property is changed on the source object.
    /// </summary>
    internal sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        #region Properties

        /// <summary>
        /// Returns/sets the value of the property
        /// </summary>
        [Description("Returns/sets the value of the property")]
        [Category("Behavior")]
        [Bindable(true)]
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    // Any exception while reading the weak reference is turned into null, the same
                    // answer as for a collected object.
                    return this._propertySource.IsAlive ? this._propertySource.Target as DependencyObject : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion //Properties

        #region Members

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier),
            new FrameworkPropertyMetadata((object)null, new PropertyChangedCallback(PropertyChangeNotifier.OnPropertyChanged)));

        private readonly WeakReference _propertySource;

        #endregion //Members

        #region Constructor

        /// <summary>
        /// The string form is parsed as a property path, for example "ActualWidth", and the
        /// DependencyProperty form wraps that property; both end in the PropertyPath constructor
        /// below.
        /// </summary>
        public PropertyChangeNotifier(DependencyObject propertySource, string path) : this(propertySource, new PropertyPath(path))
        {
        }
        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property) : this(propertySource, new PropertyPath(property))
        {
        }

        public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null)
                throw new ArgumentNullException("propertySource");

            this._propertySource = new WeakReference(propertySource);

            Binding binding = new Binding
            {
                Path = property ?? throw new ArgumentNullException("property"),
                Mode = BindingMode.OneWay,
                Source = propertySource,
            };
            // Applying the binding may already run OnPropertyChanged, but no handler can be
            // attached yet, so construction never raises ValueChanged to callers.
            BindingOperations.SetBinding(this, PropertyChangeNotifier.ValueProperty, binding);
        }

        #endregion //Constructor

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyChangeNotifier source = (PropertyChangeNotifier)d;

            // When false, Value still follows the source; only the event is skipped.
            if (source.RaiseValueChanged)
            {
                // The sender may be null if the watched object has been collected.
                source.ValueChanged?.Invoke(source.PropertySource, EventArgs.Empty);
            }
        }

        public bool RaiseValueChanged { get; set; } = true;

        public event EventHandler ValueChanged;

        #region IDisposable Members

        public void Dispose()
        {
            // Clearing resets Value to its null default, which passes through OnPropertyChanged,
            // so one last ValueChanged can fire unless RaiseValueChanged is set to false first.
            BindingOperations.ClearBinding(this, PropertyChangeNotifier.ValueProperty);
        }

        #endregion //IDisposable Members
    }
}
