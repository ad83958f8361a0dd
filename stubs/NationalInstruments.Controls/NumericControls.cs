// Stands in for the host framework's numeric controls and value formatting (NationalInstruments.Controls and
// Controls.Primitives): formatters that write a value as text (with an SI prefix when metric), text boxes that show a
// value through their formatter and take a typed one back within their range, the unit annotation attached to them,
// and the shell's combo box (Controls.Shell) that shows the state of its value and opens when typed in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.Controls
{
    public interface IValueFormatter
    {
        string Format(object value, ValuePresenterArgs args);
    }

    public sealed class ValuePresenterArgs
    {
        public ValuePresenterArgs(object source, CultureInfo culture)
        {
            Source = source;
            Culture = culture;
        }

        public object Source { get; }

        public CultureInfo Culture { get; }
    }

    /// <summary>How a numeric value out of range is brought into it.</summary>
    public enum NumericCoercionMode
    {
        None,
        ToRange
    }

    public class NumericTextBoxInt64 : NumericControl<long, long>
    {
    }

    public class NumericTextBoxDouble : NumericControl<double, double>
    {
    }
}

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>A double text box that, when the shown value's metric prefix changes, may keep the selection on the same digits.</summary>
    public class NumericTextBoxDoubleWithSelectionRecall : NationalInstruments.Controls.NumericTextBoxDouble
    {
        public bool ShouldAdjustSelectionForMetricExponentChange { get; set; }
    }

    public enum MetricValueFormat
    {
        Disabled,
        Enabled
    }

    public enum NumericFormatMode
    {
        Automatic,
        SignificantDigits,
        OnesPlace,
        DecimalPlaces
    }

    public static class NumericFormatModeExtensions
    {
        public static bool HasSignificantDigitsOrOnesPlaceFormatting(this NumericFormatMode mode) =>
            mode == NumericFormatMode.SignificantDigits || mode == NumericFormatMode.OnesPlace;
    }

    public enum SIPrefix
    {
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        None = 0,
        Kilo = 3,
        Mega = 6,
        Giga = 9
    }

    [Flags]
    public enum NumericTextBoxInteractionModes
    {
        None = 0,
        ArrowKeys = 1,
        ButtonClicks = 2,
        TextInput = 4
    }

    public abstract class ValueFormatter : IValueFormatter
    {
        public abstract string Format(object value, ValuePresenterArgs args);
    }

    /// <summary>Writes a number with six significant digits, with the SI prefix of its magnitude when metric.</summary>
    public sealed class DoubleValueFormatter : ValueFormatter
    {
        private static readonly string[] Prefixes = { "p", "n", "u", "m", string.Empty, "k", "M", "G" };

        public NumericFormatMode FormatMode { get; set; }

        public MetricValueFormat MetricValueFormat { get; set; }

        public override string Format(object value, ValuePresenterArgs args)
        {
            var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var culture = args?.Culture ?? CultureInfo.CurrentCulture;
            if (MetricValueFormat != MetricValueFormat.Enabled || number == 0 || double.IsNaN(number) || double.IsInfinity(number))
            {
                return number.ToString("G6", culture);
            }
            var exponent = Math.Max(-12, Math.Min(9, (int)Math.Floor(Math.Log10(Math.Abs(number)) / 3) * 3));
            return (number / Math.Pow(10, exponent)).ToString("G6", culture) + Prefixes[(exponent + 12) / 3];
        }
    }

    /// <summary>The unit shown beside a numeric control and the SI prefixes that may be typed.</summary>
    public static class NumericUnitDescription
    {
        public static readonly DependencyProperty AnnotationProperty =
            DependencyProperty.RegisterAttached("Annotation", typeof(string), typeof(NumericUnitDescription));

        public static readonly DependencyProperty SupportedSIPrefixesProperty =
            DependencyProperty.RegisterAttached("SupportedSIPrefixes", typeof(IEnumerable<string>), typeof(NumericUnitDescription));
    }

    /// <summary>A text box for numbers within Minimum and Maximum, shown through its formatter.</summary>
    public class NumericTextBase<TData, TValue> : TextBox
        where TValue : IComparable
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(TValue), typeof(NumericTextBase<TData, TValue>));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(TValue), typeof(NumericTextBase<TData, TValue>));

        public IValueFormatter ValueFormatter { get; set; }

        public NumericTextBoxInteractionModes InteractionMode { get; set; }

        public TValue Minimum => (TValue)GetValue(MinimumProperty);

        public TValue Maximum => (TValue)GetValue(MaximumProperty);

        /// <summary>The value brought into the range, when the range is set.</summary>
        protected TValue Coerce(TValue value)
        {
            if (Minimum.CompareTo(Maximum) >= 0)
            {
                return value;
            }
            return value.CompareTo(Minimum) < 0 ? Minimum : value.CompareTo(Maximum) > 0 ? Maximum : value;
        }
    }

    /// <summary>Shows its Value as text; text typed (when allowed) becomes the value on Enter or when focus leaves.</summary>
    public class NumericControl<TData, TValue> : NumericTextBase<TData, TValue>
        where TValue : IComparable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(TValue), typeof(NumericControl<TData, TValue>),
                new FrameworkPropertyMetadata(default(TValue), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericControl<TData, TValue>)d).ShowValue()));

        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(TValue), typeof(NumericControl<TData, TValue>));

        public NumericControl()
        {
            LostFocus += (sender, e) => TakeText();
            KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    TakeText();
                }
            };
        }

        public TValue Value
        {
            get => (TValue)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void ShowValue() =>
            Text = ValueFormatter?.Format(Value, new ValuePresenterArgs(this, CultureInfo.CurrentCulture)) ?? Convert.ToString(Value, CultureInfo.CurrentCulture);

        private void TakeText()
        {
            if (InteractionMode.HasFlag(NumericTextBoxInteractionModes.TextInput) || InteractionMode == NumericTextBoxInteractionModes.None)
            {
                try
                {
                    Value = Coerce((TValue)Convert.ChangeType(Text, typeof(TValue), CultureInfo.CurrentCulture));
                }
                catch (FormatException)
                {
                }
            }
            ShowValue();
        }
    }
}

namespace NationalInstruments.Controls.Shell
{
    /// <summary>A combo box that shows the state of its value and opens its list when the user types.</summary>
    public class ShellComboBox : ComboBox
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(object), typeof(ShellComboBox));

        public ShellComboBox()
        {
            PreviewTextInput += (sender, e) => IsDropDownOpen |= OpenOnEdit;
        }

        public bool OpenOnEdit { get; set; }
    }
}
