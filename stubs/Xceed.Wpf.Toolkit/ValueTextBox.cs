// Part of the stand-in for the Xceed WPF Toolkit (not served here): the base of TimePicker and IntegerUpDown.
// A TextBox that edits a Value: what the user types becomes the Value when the box loses focus,
// text that is no value gives way to the current Value, and each change raises ValueChanged.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public abstract class ValueTextBox<T> : TextBox where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(ValueTextBox<T>),
            new FrameworkPropertyMetadata(null, onValueChanged, (d, v) => v == null ? null : (object)((ValueTextBox<T>)d).coerce((T)v)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueTextBox<T>));

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract bool tryParse(string text, out T value);

        protected abstract string format(T value);

        protected virtual T coerce(T value)
        {
            return value;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            T value;
            if (tryParse(Text, out value))
                Value = value;
            showValue();
        }

        private void showValue()
        {
            Text = Value.HasValue ? format(Value.Value) : string.Empty;
        }

        private static void onValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueTextBox<T> box = (ValueTextBox<T>)d;
            box.showValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
