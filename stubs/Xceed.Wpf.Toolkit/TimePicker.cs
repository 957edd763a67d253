// Stand-in for the Xceed WPF Toolkit's TimePicker (the toolkit is not served here): a time the user types.
using System;

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : ValueTextBox<DateTime>
    {
        protected override bool tryParse(string text, out DateTime value)
        {
            return DateTime.TryParse(text, out value);
        }

        protected override string format(DateTime value)
        {
            return value.ToShortTimeString();
        }
    }
}
