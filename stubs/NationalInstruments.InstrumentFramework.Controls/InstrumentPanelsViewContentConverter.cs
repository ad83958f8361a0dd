// Stands in for the host framework's attribute editors (NationalInstruments.InstrumentFramework.Controls): the factory of
// the editor of a kind of view-model attribute (a card's value, a configuration-pane command shown by the editor, read
// only or read/write by the attribute's access), and the converter that labels an editor, binds it to its attribute and
// lays out a tier-two pane. The host's own editors of each kind are not stood in for: on a tier-two pane each value
// shows as its text.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework
{
    public interface IViewModelAttributeContentFactory
    {
        /// <summary>The visual a card shows for the attribute.</summary>
        FrameworkElement GetControlForSelectableItem(IViewModelAttribute viewModelAttribute);

        /// <summary>The configuration pane's command for the attribute and the factory of its editor.</summary>
        void CreateContentForConfigurationPane(IViewModelAttribute viewModelAttribute, bool canConfigureChannel, out ICommandEx command, out ICommandVisualFactory visualFactory);
    }
}

namespace NationalInstruments.InstrumentFramework.Controls
{
    /// <summary>Editors of the attributes of one kind: read only shows the value as text, read/write is read only unless overridden.</summary>
    public abstract class BaseModelAttributeContentFactory<T> : IViewModelAttributeContentFactory
        where T : class, IViewModelAttribute
    {
        public FrameworkElement GetControlForSelectableItem(IViewModelAttribute viewModelAttribute)
        {
            var textBlock = new TextBlock { DataContext = viewModelAttribute };
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(IViewModelAttribute.CurrentValueAsObject)) { Mode = BindingMode.OneWay });
            return textBlock;
        }

        public void CreateContentForConfigurationPane(IViewModelAttribute viewModelAttribute, bool canConfigureChannel, out ICommandEx command, out ICommandVisualFactory visualFactory)
        {
            command = new ShellRelayCommand { LabelTitle = viewModelAttribute.Name, UniqueId = viewModelAttribute.Name };
            visualFactory = new EditorFactory(() => canConfigureChannel && viewModelAttribute.Access == AttributeAccess.ReadWrite
                ? GetReadWriteControlForSettingsPanel((T)viewModelAttribute, false)
                : GetReadOnlyControlForSettingsPanel((T)viewModelAttribute, false));
        }

        protected virtual FrameworkElement GetReadOnlyControlForSettingsPanel(T viewModelAttribute, bool forTierTwo) =>
            InstrumentPanelsViewContentConverter.CreateReadonlyControlForSettingsPanel(viewModelAttribute, forTierTwo, nameof(IViewModelAttribute.CurrentValueAsObject));

        protected virtual FrameworkElement GetReadWriteControlForSettingsPanel(T viewModelAttribute, bool forTierTwo) =>
            GetReadOnlyControlForSettingsPanel(viewModelAttribute, forTierTwo);

        private sealed class EditorFactory : ICommandVisualFactory
        {
            private readonly System.Func<FrameworkElement> create;

            public EditorFactory(System.Func<FrameworkElement> create)
            {
                this.create = create;
            }

            public FrameworkElement CreateVisual(ICommandEx command) => create();
        }
    }

    public static class InstrumentPanelsViewContentConverter
    {
        /// <summary>Binds the control to the attribute: enabled while it is available, its tool tip the property named.</summary>
        public static void SetDataContextAndCommonBindings(IViewModelAttribute viewModelAttribute, FrameworkElement control, string toolTipPath)
        {
            control.DataContext = viewModelAttribute;
            control.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(IViewModelAttribute.Available)) { Mode = BindingMode.OneWay });
            control.SetBinding(FrameworkElement.ToolTipProperty, new Binding(toolTipPath) { Mode = BindingMode.OneWay });
        }

        /// <summary>The control under the attribute's name (beside it on a tier-two pane).</summary>
        public static FrameworkElement CreateFrameworkElementForControl(IViewModelAttribute viewModelAttribute, FrameworkElement control, bool forTierTwo)
        {
            var panel = new StackPanel { Orientation = forTierTwo ? Orientation.Horizontal : Orientation.Vertical, DataContext = viewModelAttribute };
            panel.Children.Add(new TextBlock { Text = viewModelAttribute.Name });
            panel.Children.Add(control);
            return panel;
        }

        /// <summary>The property named of the attribute as text, labeled.</summary>
        public static FrameworkElement CreateReadonlyControlForSettingsPanel(IViewModelAttribute viewModelAttribute, bool forTierTwo, string valuePath)
        {
            var textBlock = new TextBlock();
            SetDataContextAndCommonBindings(viewModelAttribute, textBlock, valuePath);
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(valuePath) { Mode = BindingMode.OneWay });
            return CreateFrameworkElementForControl(viewModelAttribute, textBlock, forTierTwo);
        }

        /// <summary>A tier-two pane: one row per attribute, its name in a column of the width given, its value beside it.</summary>
        public static FrameworkElement CreateTierTwoControlContent(IEnumerable<IViewModelAttribute> viewModelAttributes, GridLength labelWidth)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = labelWidth });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            foreach (var attribute in viewModelAttributes)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new TextBlock { Text = attribute.Name };
                var value = new TextBlock();
                SetDataContextAndCommonBindings(attribute, value, nameof(IViewModelAttribute.CurrentValueAsObject));
                value.SetBinding(TextBlock.TextProperty, new Binding(nameof(IViewModelAttribute.CurrentValueAsObject)) { Mode = BindingMode.OneWay });
                Grid.SetRow(label, grid.RowDefinitions.Count - 1);
                Grid.SetRow(value, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(value, 1);
                grid.Children.Add(label);
                grid.Children.Add(value);
            }
            return grid;
        }
    }
}
