// Stand-in for the Xceed WPF Toolkit's IntegerUpDown (the toolkit is not served here):
// a whole number the user types or steps with the Up and Down keys, never below Minimum.
using System;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : ValueTextBox<int>
    {
        public int Minimum { get; set; } = int.MinValue;

        protected override bool tryParse(string text, out int value)
        {
            return int.TryParse(text, out value);
        }

        protected override string format(int value)
        {
            return value.ToString();
        }

        protected override int coerce(int value)
        {
            return Math.Max(value, Minimum);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }
    }
}
