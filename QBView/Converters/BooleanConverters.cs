/*
 * Value converters for WPF bindings. A generic converter maps a bool onto one of two values of any
 * type, and a sealed subclass fixes those values to Visible and Collapsed. Another converter shows
 * an element only for a non-empty string. The last turns multi-line text into a FlowDocument of
 * bullet lists. The last two convert in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.IO;
using System.Windows.Documents;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.QBView.Converters
{
    /// <summary>
    /// Holds the two target values: Convert picks one from the bound bool, and ConvertBack gives
    /// true only for a value equal to True.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public T True { get; set; }
        public T False { get; set; }
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true gives False, including null and any non-bool value.
            return value is bool && (bool)value ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Equality is tested with the default comparer for T, so null or a value of another
            // type gives false rather than throwing.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }

    /// <summary>
    /// Because false maps to Collapsed, a hidden element takes no layout space.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }

    public class StringNotEmptyVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and empty strings both end at Collapsed.
            if (null != value)
            {
                string strValue = (string)value;
                if (!string.IsNullOrEmpty(strValue) && strValue.Length > 0)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TextToFlowDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FlowDocument doc = new FlowDocument();

            if (value is string)
            {
                using (var reader = new StringReader((string)value))
                {
                    string line = null;

                    // Each non-empty line becomes its own one-item List with a disc bullet, so
                    // blank lines are dropped; "a\n\nb" gives two List blocks.
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!String.IsNullOrEmpty(line))
                        {
                            Paragraph paragraph = new Paragraph(new Run(line));
                            ListItem item = new ListItem(paragraph);
                            List list = new List(item);
                            list.MarkerStyle = TextMarkerStyle.Disc;
                            doc.Blocks.Add(list);
                        }
                    }
                }
            }

            // A non-string value gives an empty document, not null.
            return doc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
