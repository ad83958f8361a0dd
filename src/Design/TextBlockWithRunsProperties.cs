/*
 * Adds an attached bool property that shows a TextBlock's text as its tooltip when the text is
 * clipped. Setting the property to true subscribes a MouseEnter handler, and setting it to false
 * removes it. On each mouse enter the clip state is checked again, so the tooltip follows resizes
 * and text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public static class TextBlockWithRunsProperties
    {
        /// <summary>
        /// Dependency property to automatically show a tooltip for clipped <see cref="TextBlock"/> controls when it is mouse entered.
        /// </summary>
        public static readonly DependencyProperty UpdateAutoToolTipOnMouseEnterProperty =
            DependencyProperty.RegisterAttached("AutoToolTipOnMouseEnter", typeof(bool), typeof(TextBlockWithRunsProperties), new PropertyMetadata(false, OnUpdateAutoToolTipOnMouseEnterPropertyChanged));

        /// <summary>
        /// Gets the AutoToolTipOnMouseEnter Attached Property
        /// </summary>
        public static bool GetUpdateAutoToolTipOnMouseEnter(DependencyObject source)
        {
            return (bool)source.GetValue(UpdateAutoToolTipOnMouseEnterProperty);
        }

        /// <summary>
        /// Sets the AutoToolTipOnMouseEnter Attached Property
        /// </summary>
        public static void SetUpdateAutoToolTipOnMouseEnter(DependencyObject source, bool value)
        {
            source.SetValue(UpdateAutoToolTipOnMouseEnterProperty, value);
        }

        private static void OnUpdateAutoToolTipOnMouseEnterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property can be set on any element, but only TextBlocks react; on others it has
            // no effect.
            var textBlock = d as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // NewValue is boxed, so Equals compares the value rather than the reference.
            if (e.NewValue.Equals(true))
            {
                // Property callbacks run only when the value changes, so this is not added twice
                // for repeated sets of true.
                textBlock.MouseEnter += TextBlock_MouseEnter;
            }
            else
            {
                textBlock.MouseEnter -= TextBlock_MouseEnter;
            }
        }

        private static void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                ComputeAutoToolTip(textBlock);
            }
        }

        private static void ComputeAutoToolTip(TextBlock textBlock)
        {
            // Clearing the tooltip when the text fits removes any tooltip set on an earlier mouse
            // enter.
            if (TextBlockProperties.IsTextClipped(textBlock))
            {
                ToolTipService.SetToolTip(textBlock, textBlock.Text);
            }
            else
            {
                ToolTipService.SetToolTip(textBlock, null);
            }
        }
    }
}
