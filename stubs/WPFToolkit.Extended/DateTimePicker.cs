// Stand-in for the Extended WPF Toolkit's DateTimePicker: a date picker and an "HH:mm" time box
// that together edit Value.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    [TemplatePart(Name = "PART_Date", Type = typeof(DatePicker))]
    [TemplatePart(Name = "PART_Time", Type = typeof(TextBox))]
    public class DateTimePicker : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowValue()));

        private DatePicker _date;
        private TextBox _time;
        private bool _showing;

        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_date != null)
            {
                _date.SelectedDateChanged -= Part_Changed;
            }
            if (_time != null)
            {
                _time.LostFocus -= Part_Changed;
            }
            _date = GetTemplateChild("PART_Date") as DatePicker;
            _time = GetTemplateChild("PART_Time") as TextBox;
            if (_date != null)
            {
                _date.SelectedDateChanged += Part_Changed;
            }
            if (_time != null)
            {
                _time.LostFocus += Part_Changed;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            if (_date == null || _time == null)
            {
                return;
            }
            _showing = true;
            _date.SelectedDate = Value.HasValue ? Value.Value.Date : (DateTime?)null;
            _time.Text = Value.HasValue ? Value.Value.ToString("HH:mm") : "";
            _showing = false;
        }

        /// <summary>
        /// No date clears Value; a time that does not read as hh:mm keeps the time Value had.
        /// </summary>
        private void Part_Changed(object sender, RoutedEventArgs e)
        {
            if (_showing || _date == null || _time == null)
            {
                return;
            }
            if (!_date.SelectedDate.HasValue)
            {
                Value = null;
                ShowValue();
                return;
            }
            TimeSpan time;
            if (!TimeSpan.TryParse(_time.Text, out time) || time < TimeSpan.Zero || time.Days > 0)
            {
                time = Value.HasValue ? Value.Value.TimeOfDay : TimeSpan.Zero;
            }
            Value = _date.SelectedDate.Value.Date + time;
            ShowValue();
        }
    }
}
