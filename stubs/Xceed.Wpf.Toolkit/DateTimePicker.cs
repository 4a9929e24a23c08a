// Stand-in for the Xceed toolkit's DateTimePicker: a text box that edits a DateTime? Value, with FormatString when Format is Custom.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Edits a nullable DateTime as plain text: text is parsed on Enter or on focus loss, and any
    /// change to Value, Format or FormatString rewrites the text.
    /// </summary>
    public enum DateTimeFormat
    {
        FullDateTime,
        Custom
    }

    /// <summary>
    /// Unlike the Xceed control, which adds a drop-down calendar and up/down spinners, this stub is
    /// a bare text box.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(DateTime?), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register(nameof(Format), typeof(DateTimeFormat), typeof(DateTimePicker),
                new PropertyMetadata(DateTimeFormat.FullDateTime, OnDisplayChanged));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(DateTimePicker),
                new PropertyMetadata(null, OnDisplayChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private string Pattern => Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : "F";

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        private void Commit()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (DateTime.TryParseExact(Text.Trim(), Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed)
                || DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
            {
                Value = parsed;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value?.ToString(Pattern, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimePicker)d).ShowValue();
        }
    }
}
