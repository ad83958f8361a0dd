/*
 * WPF user control for the table editor. The constructor loads the XAML layout, sets the given
 * view model as the data context and merges two skin resource dictionaries, so the brushes and
 * data-viewer styles they define are available inside the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for TableView.xaml
    /// </summary>
    public partial class TableView : UserControl
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        public TableView(TableViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/NationalInstruments.Controls.SkinProviders.Industry;component/SystemSkins/All/Themes/Brushes.System.xaml") });
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/NationalInstruments.Controls.SkinProviders.Industry;component/SystemSkins/DataViewer.System.WPF.xaml") });
        }
    }
}
