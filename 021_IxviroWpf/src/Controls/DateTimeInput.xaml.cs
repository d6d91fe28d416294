/*
 * Edits a nullable date-and-time through a date text box with a popup calendar and shortcut list,
 * plus three text boxes for hour, minute and second. User input from each of these parts is turned
 * into a DateTime and passed to SetDateTimeValue, which writes SelectedDate and raises
 * SelectedDateChanged. The SelectedDate property callback then rewrites every text box and the
 * calendar from the new value. While it does so, IsInternalDateUpdate is set so the TextChanged
 * and calendar handlers skip the control's own output instead of parsing it back.
 * ChangeNotificationMode decides whether typed text is applied on each text change or only when a
 * box loses focus, and the style and visibility properties are pushed onto the named elements by
 * their callbacks.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ixviro.Core.Utils;

#endregion

namespace Ixviro.Wpf.Controls
{
    public partial class DateTimeInput
    {
        /// <summary>
        /// KeyPress applies typed text on every TextChanged; FocusLost waits for the box's
        /// LostFocus. KeyPress is the first member, so it is the value ChangeNotificationMode holds
        /// until set.
        /// </summary>
        public enum ChangeNotificationModes { KeyPress, FocusLost }

        /// <summary>
        /// Selects which field of the current value SetCurrentDateValueFromTextTime replaces.
        /// </summary>
        protected enum TimeComponents { Hour, Minute, Second };

        #region Events

        /// <summary>
        /// Raised only from SetDateTimeValue, so only for changes made through this control's own
        /// inputs; assigning SelectedDate from code or a binding refreshes the display through the
        /// property callback but does not raise this event.
        /// </summary>
        public event EventHandler<EventArgs<DateTime?>> SelectedDateChanged;
        /// <summary>
        /// Instance overload that raises the event; the static method of the same name is the
        /// property callback that refreshes the display.
        /// </summary>
        private void OnSelectedDateChanged(DateTime? datetime)
        {
            if (SelectedDateChanged != null)
            {
                SelectedDateChanged(this, new EventArgs<DateTime?>(datetime));
            }
        }

        #endregion 

        #region Properties

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }
        /// <summary>
        /// Null means no value: the date and time boxes are blanked and the placeholder is shown.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnSelectedDateChanged));

        public string DatePlaceHolder
        {
            get { return (string)GetValue(DatePlaceHolderProperty); }
            set { SetValue(DatePlaceHolderProperty, value); }
        }
        public static readonly DependencyProperty DatePlaceHolderProperty =
            DependencyProperty.Register("DatePlaceHolder", typeof(string), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnDatePlaceHolderChanged));

        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }
        /// <summary>
        /// When DateFormat is null or empty, GetCurrentDateFormat falls back to the current UI
        /// culture's short date pattern.
        /// </summary>
        public static readonly DependencyProperty DateFormatProperty =
            DependencyProperty.Register("DateFormat", typeof(string), typeof(DateTimeInput), new FrameworkPropertyMetadata(Consts.DefaultDateFormatText, OnDateFormatChanged));

        public bool IsDateVisible
        {
            get { return (bool)GetValue(IsDateVisibleProperty); }
            set { SetValue(IsDateVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsDateVisibleProperty =
            DependencyProperty.Register("IsDateVisible", typeof(bool), typeof(DateTimeInput), new FrameworkPropertyMetadata(true, OnIsDateVisibleChanged));

        /// <summary>
        /// Decides whether focusing or clicking the date box opens the calendar popup; turning it
        /// off also closes a popup that is already open.
        /// </summary>
        public bool IsCalendardEnabled
        {
            get { return (bool)GetValue(IsCalendardEnabledProperty); }
            set { SetValue(IsCalendardEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsCalendardEnabledProperty =
            DependencyProperty.Register("IsCalendardEnabled", typeof(bool), typeof(DateTimeInput), new FrameworkPropertyMetadata(true, OnIsCalendardEnabledChanged));

        public bool IsTimeVisible
        {
            get { return (bool)GetValue(IsTimeVisibleProperty); }
            set { SetValue(IsTimeVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsTimeVisibleProperty =
            DependencyProperty.Register("IsTimeVisible", typeof(bool), typeof(DateTimeInput), new FrameworkPropertyMetadata(true, OnIsTimeVisibleChanged));

        public IEnumerable<Shortcut> DateShortcuts
        {
            get { return (IEnumerable<Shortcut>)GetValue(DateShortcutsProperty); }
            set { SetValue(DateShortcutsProperty, value); }
        }
        /// <summary>
        /// Items for the popup's shortcut list; clicking one assigns its Date through
        /// DateShortcut_PreviewMouseDown.
        /// </summary>
        public static readonly DependencyProperty DateShortcutsProperty =
            DependencyProperty.Register("DateShortcuts", typeof(IEnumerable<Shortcut>), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnDateShortcutsChanged));

        public Style PopupStyle
        {
            get { return (Style)GetValue(PopupStyleProperty); }
            set { SetValue(PopupStyleProperty, value); }
        }
        public static readonly DependencyProperty PopupStyleProperty =
            DependencyProperty.Register("PopupStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnPopupStyleChanged));

        public Style ClosePopupButtonStyle
        {
            get { return (Style)GetValue(ClosePopupButtonStyleProperty); }
            set { SetValue(ClosePopupButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty ClosePopupButtonStyleProperty =
            DependencyProperty.Register("ClosePopupButtonStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnClosePopupButtonStyleChanged));

        public Style DateShortcutsListBoxStyle
        {
            get { return (Style)GetValue(DateShortcutsListBoxStyleProperty); }
            set { SetValue(DateShortcutsListBoxStyleProperty, value); }
        }
        public static readonly DependencyProperty DateShortcutsListBoxStyleProperty =
            DependencyProperty.Register("DateShortcutsListBoxStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnDateShortcutsListBoxStyleChanged));

        public Style DateTextBoxStyle
        {
            get { return (Style)GetValue(DateTextBoxStyleProperty); }
            set { SetValue(DateTextBoxStyleProperty, value); }
        }
        public static readonly DependencyProperty DateTextBoxStyleProperty =
            DependencyProperty.Register("DateTextBoxStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnDateTextBoxStyleChanged));

        public Style TimeTextBoxStyle
        {
            get { return (Style)GetValue(TimeTextBoxStyleProperty); }
            set { SetValue(TimeTextBoxStyleProperty, value); }
        }
        public static readonly DependencyProperty TimeTextBoxStyleProperty =
            DependencyProperty.Register("TimeTextBoxStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnTimeTextBoxStyleChanged));

        public Style TimeSeparatorLabelStyle
        {
            get { return (Style)GetValue(TimeSeparatorLabelStyleProperty); }
            set { SetValue(TimeSeparatorLabelStyleProperty, value); }
        }
        public static readonly DependencyProperty TimeSeparatorLabelStyleProperty =
            DependencyProperty.Register("TimeSeparatorLabelStyle", typeof(Style), typeof(DateTimeInput), new FrameworkPropertyMetadata(null, OnTimeSeparatorLabelStyleChanged));

        /// <summary>
        /// A plain CLR property, not a dependency property, so it can be set in code or XAML but
        /// not bound or styled.
        /// </summary>
        public ChangeNotificationModes ChangeNotificationMode { get; set; }

        /// <summary>
        /// Set while the control writes into its own text boxes and calendar, so their change
        /// handlers return early instead of feeding that text back into SelectedDate.
        /// </summary>
        private bool IsInternalDateUpdate { get; set; }

        /// <summary>
        /// Set after a shortcut click and reset to null by the next SetDateTimeValue call that
        /// writes a value.
        /// </summary>
        public Shortcut LastSelectedDateShortcut { get; private set; }

        #endregion

        #region Init

        public DateTimeInput()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Private Methods

        private string GetCurrentDateFormat()
        {
            return !string.IsNullOrEmpty(this.DateFormat) ? this.DateFormat : CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        }
        /// <summary>
        /// Writes only when the value differs, unless forced: null over null or an equal date does
        /// nothing. SetCurrentValue keeps any binding on SelectedDate in place; the write runs the
        /// property callback, then the event is raised, then the shortcut record is cleared.
        /// </summary>
        private void SetDateTimeValue(DateTime? datetime, bool forceNotification = false)
        {
            if (forceNotification ||
                (datetime.HasValue && this.SelectedDate != datetime) ||
                (!datetime.HasValue && this.SelectedDate.HasValue))
            {
                this.SetCurrentValue(DateTimeInput.SelectedDateProperty, datetime);
                this.OnSelectedDateChanged(datetime);
                this.LastSelectedDateShortcut = null;
            }
        }
        /// <summary>
        /// Parses the text as an integer, clamps it to the component's range and rebuilds the
        /// current value with only that field replaced. Minute text "75" becomes 59 and "-3"
        /// becomes 0. Text that does not parse, including an empty box, returns false and leaves
        /// SelectedDate unchanged. With no date selected the base is DateTime.MinValue, so typing
        /// hour 7 yields MinValue's date at 07:00:00. Callers ignore the return value.
        /// </summary>
        private bool SetCurrentDateValueFromTextTime(string value, TimeComponents timeComponent)
        {
            var datetime = DateTime.MinValue;
            var number = 0;

            try
            {
                number = int.Parse(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }

            if (this.SelectedDate != null)
                datetime = this.SelectedDate.Value;

            switch (timeComponent)
            {
                case TimeComponents.Hour:
                    number = Math.Max(0, Math.Min(23, number));
                    datetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, number, datetime.Minute, datetime.Second);
                    break;
                case TimeComponents.Minute:
                    number = Math.Max(0, Math.Min(59, number));
                    datetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, number, datetime.Second);
                    break;
                case TimeComponents.Second:
                    number = Math.Max(0, Math.Min(59, number));
                    datetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, number);
                    break;
            }

            SetDateTimeValue(datetime);
            return true;
        }

        /// <summary>
        /// A key counts as a digit when the character from GetChar parses as an integer; any
        /// exception during conversion or parsing counts as not a digit.
        /// </summary>
        private bool IsNumberInput(Key key)
        {
            try
            {
                var createdChar = key.GetChar();
                var result = int.Parse(createdChar.ToString() ?? "");

                return result >= 0;
            }
            catch
            {
                return false;
            }
        }
        private bool IsValidDateTimeKey(Key key)
        {
            if (!this.IsNumberInput(key))
            {
                // Besides digits and editing keys, the only characters allowed are those in the
                // current format. With "dd.MM.yyyy", the letters d, M and y pass, as does the
                // '.' separator.
                return IsEditingKey(key) || this.GetCurrentDateFormat().Distinct().ToList().Contains(key.GetChar());
            }

            return true;
        }
        /// <summary>
        /// Navigation and deletion keys that both key filters let through. Escape and Return are
        /// handled separately by the date box.
        /// </summary>
        private bool IsEditingKey(Key key)
        {
            return key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right || key == Key.Tab || key == Key.Home || key == Key.End || key == Key.Back || key == Key.Delete;
        }

        /// <summary>
        /// Empty text clears the value. Otherwise the text is tried first as an exact match of the
        /// current format with the invariant culture, then with DateTime.Parse, which uses the
        /// current culture. If both fail, SelectedDate is left as it was, so half-typed text keeps
        /// the previous date. Only the date part is taken from the text; hour, minute and second
        /// come from the current value, or are 0 when nothing is selected.
        /// </summary>
        private void NotifyDateChange(string date)
        {
            if (string.IsNullOrEmpty(date))
            {
                this.SetDateTimeValue(null);
                return;
            }

            DateTime? parsedDate = null;

            try
            {
                parsedDate = DateTime.ParseExact(date, GetCurrentDateFormat(), CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            if (!parsedDate.HasValue)
            {
                try
                {
                    parsedDate = DateTime.Parse(date);
                }
                catch
                {
                }
            }

            if (!parsedDate.HasValue)
            {
                return;
            }

            this.SetDateTimeValue(new DateTime(parsedDate.Value.Year, parsedDate.Value.Month, parsedDate.Value.Day, (this.SelectedDate?.Hour ?? 0), (this.SelectedDate?.Minute ?? 0), (this.SelectedDate?.Second ?? 0)));
        }

        #endregion

        #region Dependency Property Callbacks

        /// <summary>
        /// Refreshes all inputs from the new value. The flag is raised first because setting the
        /// date text, the time texts and CalendarDate.SelectedDate triggers their change handlers,
        /// which would otherwise parse these values back. Time fields are written without padding,
        /// so five minutes shows as "5". The date box and its placeholder are swapped by opacity,
        /// so both stay in the layout.
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.IsInternalDateUpdate = true;

            var v = e.NewValue as DateTime?;

            if (v.HasValue)
            {
                obj.TBoxDate.Text = v.Value.ToString(obj.GetCurrentDateFormat());
                obj.CalendarDate.DisplayDate = v.Value;
                obj.CalendarDate.SelectedDate = v;

                obj.TBoxTimeHour.Text = v.Value.Hour.ToString();
                obj.TBoxTimeMinute.Text = v.Value.Minute.ToString();
                obj.TBoxTimeSecond.Text = v.Value.Second.ToString();

                obj.TBoxDatePlaceHolder.Opacity = 0;
            }
            else
            {
                obj.TBoxDate.Text = null;
                obj.TBoxTimeHour.Text = null;
                obj.TBoxTimeMinute.Text = null;
                obj.TBoxTimeSecond.Text = null;

                obj.TBoxDatePlaceHolder.Opacity = 1;
            }

            obj.TBoxDate.Opacity = v.HasValue ? 1 : 0;

            obj.IsInternalDateUpdate = false;
        }
        private static void OnDatePlaceHolderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.TBoxDatePlaceHolder.Text = e.NewValue + "";
        }
        /// <summary>
        /// Reformats the shown date with the new format. Null or empty values are ignored here, so
        /// clearing DateFormat leaves the old text until SelectedDate next changes, although
        /// parsing switches to the culture pattern at once.
        /// </summary>
        private static void OnDateFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewValue + ""))
            {
                var obj = d as DateTimeInput;

                obj.IsInternalDateUpdate = true;

                if (obj.SelectedDate.HasValue)
                {
                    obj.TBoxDate.Text = obj.SelectedDate.Value.ToString(e.NewValue + "");
                }
                else
                {
                    obj.TBoxDate.Text = null;
                }

                obj.IsInternalDateUpdate = false;
            }
        }
        /// <summary>
        /// The placeholder follows the date box's visibility, and any open popup is closed.
        /// </summary>
        private static void OnIsDateVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.TBoxDate.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
            obj.TBoxDatePlaceHolder.Visibility = obj.TBoxDate.Visibility;
            obj.PopupDate.IsOpen = false;
        }
        private static void OnIsCalendardEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            if (!(bool)e.NewValue)
            {
                obj.PopupDate.IsOpen = false;
            }
        }
        private static void OnIsTimeVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.TimeArea.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// The list box shows the assigned collection as given; passing something that is not an
        /// IEnumerable of Shortcut sets the source to null.
        /// </summary>
        private static void OnDateShortcutsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.LBoxCalendarShortcuts.ItemsSource = e.NewValue as IEnumerable<Shortcut>;
        }
        private static void OnPopupStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.BorderPopup.Style = e.NewValue as Style;
        }
        private static void OnClosePopupButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.ButClosePopup.Style = e.NewValue as Style;
        }
        private static void OnDateShortcutsListBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.LBoxCalendarShortcuts.Style = e.NewValue as Style;
        }
        private static void OnDateTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.TBoxDate.Style = e.NewValue as Style;
            obj.TBoxDatePlaceHolder.Style = e.NewValue as Style;
        }
        private static void OnTimeTextBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.TBoxTimeHour.Style = e.NewValue as Style;
            obj.TBoxTimeMinute.Style = e.NewValue as Style;
            obj.TBoxTimeSecond.Style = e.NewValue as Style;
        }
        private static void OnTimeSeparatorLabelStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DateTimeInput;

            obj.LabelTimeSeparator1.Style = e.NewValue as Style;
            obj.LabelTimeSeparator2.Style = e.NewValue as Style;
        }

        #endregion

        #region Control Event Handlers

        /// <summary>
        /// In KeyPress mode every edit is tried as a date; intermediate text that fails to parse is
        /// ignored, and text that parses is applied at once.
        /// </summary>
        private void TBoxDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInternalDateUpdate)
                return;

            var textBox = sender as TextBox;

            if (ChangeNotificationMode == ChangeNotificationModes.KeyPress)
            {
                NotifyDateChange(textBox.Text);
            }
        }
        /// <summary>
        /// Escape and Return close the popup, and the key is not marked handled, so it still
        /// reaches the text box. Any other key is blocked unless IsValidDateTimeKey accepts it.
        /// </summary>
        private void TBoxDate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                this.PopupDate.IsOpen = false;
                return;
            }

            if (!IsValidDateTimeKey(e.Key))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Shows the real text in place of the placeholder and opens the popup when the calendar is
        /// enabled.
        /// </summary>
        private void TBoxDate_GotFocus(object sender, RoutedEventArgs e)
        {
            this.TBoxDate.Opacity = 1;
            this.TBoxDatePlaceHolder.Opacity = 0;
            this.PopupDate.IsOpen = this.IsCalendardEnabled;

            Keyboard.Focus(this.TBoxDate);
        }
        private void TBoxDate_LostFocus(object sender, RoutedEventArgs e)
        {
            // In FocusLost mode this is the only point where typed date text is applied.
            if (ChangeNotificationMode == ChangeNotificationModes.FocusLost)
            {
                NotifyDateChange(TBoxDate.Text);
            }

            // Read after NotifyDateChange so the opacity below reflects the value just applied.
            var datetime = this.SelectedDate;

            this.TBoxDatePlaceHolder.Opacity = (datetime != null) ? 0 : 1;
            this.TBoxDate.Opacity = (datetime != null) ? 1 : 0;
        }
        /// <summary>
        /// A click on an already focused box raises no new GotFocus, so the popup is reopened here
        /// as well.
        /// </summary>
        private void TBoxDate_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.PopupDate.IsOpen = this.IsCalendardEnabled;
        }
        /// <summary>
        /// Skipped when the property callback sets the calendar. The picked day is combined with
        /// the current hour, minute and second, or zeros when nothing is selected. The popup is
        /// closed last, after the Focus call, so it ends closed even if focusing the date box
        /// reopens it.
        /// </summary>
        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInternalDateUpdate)
                return;

            this.TBoxDate.Focus();

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                var dateOnly = (DateTime)e.AddedItems[0];
                var date = new DateTime(dateOnly.Year, dateOnly.Month, dateOnly.Day, this.SelectedDate?.Hour ?? 0, this.SelectedDate?.Minute ?? 0, this.SelectedDate?.Second ?? 0);

                this.SetDateTimeValue(date);
            }

            this.PopupDate.IsOpen = false;
        }
        /// <summary>
        /// The clicked element's DataContext is expected to be a Shortcut; other elements are
        /// ignored. The write is forced, so clicking the same shortcut again re-raises
        /// SelectedDateChanged, and a null Date clears the value. LastSelectedDateShortcut is
        /// assigned after SetDateTimeValue because that call resets it to null.
        /// </summary>
        private void DateShortcut_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as FrameworkElement;
            if (tb == null)
                return;

            var shortcut = tb.DataContext as Shortcut;
            if (shortcut == null)
                return;

            this.PopupDate.IsOpen = false;

            SetDateTimeValue(shortcut.Date, true);

            this.LastSelectedDateShortcut = shortcut;
        }

        /// <summary>
        /// The first click only focuses the box and swallows the click, so the caret placement does
        /// not undo the SelectAll done in GotFocus; later clicks place the caret normally.
        /// </summary>
        private void TBoxTime_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tbox = sender as TextBox;
            if (tbox == null)
                return;

            if (!tbox.IsKeyboardFocusWithin)
            {
                tbox.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Selecting all text lets the next digit typed replace the whole field.
        /// </summary>
        private void TBoxTime_GotFocus(object sender, RoutedEventArgs e)
        {
            var tbox = sender as TextBox;
            if (tbox == null)
                return;

            tbox.SelectAll();

            this.PopupDate.IsOpen = false;
        }
        /// <summary>
        /// Time boxes accept only digits and editing keys.
        /// </summary>
        private void TBoxTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsNumberInput(e.Key))
            {
                if (IsEditingKey(e.Key))
                    return;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Each edit applies at once: typing "2" then "5" gives hour 2 and then 25, which is
        /// clamped to 23. The changed value makes the property callback rewrite the box to "23",
        /// and the flag keeps that rewrite from re-entering this handler.
        /// </summary>
        private void TBoxTimeHour_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInternalDateUpdate)
                return;

            var textbox = sender as TextBox;

            if (ChangeNotificationMode == ChangeNotificationModes.KeyPress)
            {
                SetCurrentDateValueFromTextTime(textbox.Text, TimeComponents.Hour);
            }
        }
        /// <summary>
        /// No IsInternalDateUpdate check is needed here, because the property callback changes
        /// text, not focus.
        /// </summary>
        private void TBoxTimeHour_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ChangeNotificationMode == ChangeNotificationModes.FocusLost)
            {
                SetCurrentDateValueFromTextTime(this.TBoxTimeHour.Text, TimeComponents.Hour);
            }
        }

        /// <summary>
        /// Same flow as the hour box, clamped to 0..59.
        /// </summary>
        private void TBoxTimeMinute_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInternalDateUpdate)
                return;

            var textbox = sender as TextBox;

            if (ChangeNotificationMode == ChangeNotificationModes.KeyPress)
            {
                SetCurrentDateValueFromTextTime(textbox.Text, TimeComponents.Minute);
            }
        }
        private void TBoxTimeMinute_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ChangeNotificationMode == ChangeNotificationModes.FocusLost)
            {
                SetCurrentDateValueFromTextTime(this.TBoxTimeMinute.Text, TimeComponents.Minute);
            }
        }

        /// <summary>
        /// Same flow as the hour box, clamped to 0..59.
        /// </summary>
        private void TBoxTimeSecond_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInternalDateUpdate)
                return;

            var textbox = sender as TextBox;

            if (ChangeNotificationMode == ChangeNotificationModes.KeyPress)
            {
                SetCurrentDateValueFromTextTime(textbox.Text, TimeComponents.Second);
            }
        }
        private void TBoxTimeSecond_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ChangeNotificationMode == ChangeNotificationModes.FocusLost)
            {
                SetCurrentDateValueFromTextTime(this.TBoxTimeSecond.Text, TimeComponents.Second);
            }
        }

        /// <summary>
        /// Only closes the popup; the value is not changed.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.PopupDate.IsOpen = false;
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// One entry of the shortcut list: Label is for display and Date is the value applied on
        /// click, with null clearing the selection. Tag is not read by this control.
        /// </summary>
        public class Shortcut
        {
            public string Label { get; set; }

            public DateTime? Date { get; set; }

            public object Tag { get; set; }

            public Shortcut(string label, DateTime? date)
            {
                this.Label = label;
                this.Date = date;
            }
        }

        #endregion
    }
}
