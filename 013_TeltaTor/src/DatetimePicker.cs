/*
 * Joins a date picker and a time picker into one nullable DateTime, and shows a text prefix held
 * in a dependency property. InitializeComponent loads the markup and finds the three named child
 * controls, so it has to run before DateTime or Prefix changes reach them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace TeltaTor {
    public class DatetimePicker : System.Windows.Controls.UserControl {
        internal System.Windows.Controls.TextBlock prefixText;
        internal System.Windows.Controls.DatePicker datePicker;
        internal System.Windows.Controls.TimePicker timePicker;
        private bool _contentLoaded;
        public DatetimePicker() {
            InitializeComponent();
        }
        /// <summary>
        /// Each change to Prefix calls OnPrefixChanged, which copies the new string into
        /// prefixText.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PrefixProperty = System.Windows.DependencyProperty.Register(c.ae(1168476276), typeof(string), typeof(DatetimePicker), new System.Windows.PropertyMetadata(OnPrefixChanged));
        private static void OnPrefixChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            ((DatetimePicker)d).prefixText.Text = (string)e.NewValue;
        }
        public System.Nullable<System.DateTime> DateTime {
            get {
                System.Nullable<System.DateTime> date = datePicker.SelectedDate;
                // The result is null unless both a date and a time are selected.
                if ((date == null)) {
                    return null;
                }
                System.Nullable<System.DateTime> time = timePicker.Value;
                if ((time == null)) {
                    return null;
                }
                // Keeps only the day from the date picker and only the clock time from the time
                // picker, whatever day the time value carries.
                return date.Value.Date + time.Value.TimeOfDay;
            }
            set {
                // Null leaves both pickers as they are rather than clearing them.
                if ((value == null)) {
                    return;
                }
                datePicker.SelectedDate = value.Value;
                timePicker.Value = value.Value;
            }
        }
        public string Prefix {
            get {
                return (string)GetValue(PrefixProperty);
            }
            set {
                SetValue(PrefixProperty, value);
            }
        }
        /// <summary>
        /// _contentLoaded makes calls after the first do nothing.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent((object)this, new System.Uri(c.ae(1168477159), System.UriKind.Relative));
            prefixText = ((System.Windows.Controls.TextBlock)(this.FindName(c.ae(1168476205))));
            datePicker = ((System.Windows.Controls.DatePicker)(this.FindName(c.ae(1168476254))));
            timePicker = ((System.Windows.Controls.TimePicker)(this.FindName(c.ae(1168476225))));
        }
    }
}
