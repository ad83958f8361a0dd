using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Helpers for creating and applying data bindings from code.
    /// </summary>
    internal static class BindingUtility
    {
        /// <summary>
        /// Binds the target property of the control to the named source property.
        /// </summary>
        public static void SetBinding(this FrameworkElement control, DependencyProperty targetProperty, string sourcePropertyName, BindingMode bindingMode)
        {
            // Overloads pass null for any converter or parameter they omit.
            SetBinding(control, targetProperty, sourcePropertyName, bindingMode, null, null);
        }

        /// <summary>
        /// Binds the target property of the control to the named source property using a converter.
        /// </summary>
        public static void SetBinding(this FrameworkElement control, DependencyProperty targetProperty, string sourcePropertyName, BindingMode bindingMode, IValueConverter converter)
        {
            SetBinding(control, targetProperty, sourcePropertyName, bindingMode, converter, null);
        }

        /// <summary>
        /// Binds the target property of the control to the named source property using a converter and its parameter.
        /// </summary>
        public static void SetBinding(this FrameworkElement control, DependencyProperty targetProperty, string sourcePropertyName, BindingMode bindingMode, IValueConverter converter, object converterParameter)
        {
            control.SetBinding(targetProperty, CreateBinding(sourcePropertyName, bindingMode, converter, converterParameter));
        }

        /// <summary>
        /// Creates a binding to the named source property.
        /// </summary>
        public static Binding CreateBinding(string sourcePropertyName, BindingMode bindingMode)
        {
            return CreateBinding(sourcePropertyName, bindingMode, null, null);
        }

        /// <summary>
        /// Creates a binding to the named source property using a converter.
        /// </summary>
        public static Binding CreateBinding(string sourcePropertyName, BindingMode bindingMode, IValueConverter converter)
        {
            return CreateBinding(sourcePropertyName, bindingMode, converter, null);
        }

        /// <summary>
        /// Creates a binding to the named source property using a converter and its parameter.
        /// </summary>
        public static Binding CreateBinding(string sourcePropertyName, BindingMode bindingMode, IValueConverter converter, object converterParameter)
        {
            // The binding has no Source set, so it resolves against the control's DataContext.
            return new Binding
            {
                Path = new PropertyPath(sourcePropertyName),
                Mode = bindingMode,
                Converter = converter,
                ConverterParameter = converterParameter
            };
        }
    }
}
