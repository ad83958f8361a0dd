/*
 * Exercises the channel and card view models and a device-list view model against in-memory
 * instruments and a composition host. Helpers build channels from string attributes and fill an
 * instrument's selectable items. Each test then drives one side (the instrument, the card panel or
 * the device manager) and checks what the other side shows. The tests cover card selection writing
 * back to the instrument, cards following adds, removes, replacements and renames until the
 * instrument is finalized, and discovered devices no longer updating after finalization. A last
 * test checks equality and ordering of the table-number wrappers through two small stubs.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.Design;
using Xunit;
using MinimalCards = NationalInstruments.InstrumentFramework.Document.Design.Minimal.SelectableItemsControlViewModel;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class ChannelViewTests
    {
        /// <summary>
        /// Wraps a read-write, automatically applied string attribute holding the name. The tests
        /// read it back both as Name.CurrentValue and as the card's Label.
        /// </summary>
        private static ChannelViewModel Channel(string name) =>
            new ChannelViewModel(new StringViewModelAttribute(AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.AutomaticallyApplied, new HelpSource(null, "Name"), name), null, null));

        private static InstrumentViewModel InstrumentWith(params string[] channels)
        {
            var instrumentViewModel = new InstrumentViewModel();
            // Adds channels one at a time in argument order, so index 0 is the first name given;
            // the card order checked below relies on this.
            channels.Select(Channel).ToList().ForEach(instrumentViewModel.SelectableItems.Add);
            return instrumentViewModel;
        }

        [Fact]
        public void CardsSelectedInThePanelSelectTheirChannelsAndNoOthers()
        {
            var instrument = InstrumentWith("ai0", "ai1", "ai2");
            var cards = new MinimalCards(instrument);
            var told = new List<string>();
            // Subscribes to every card before selecting, so each IsSelected change is recorded by
            // property name.
            cards.Cards.ToList().ForEach(card => card.PropertyChanged += (sender, e) => told.Add(e.PropertyName));

            // Selects the first and third cards, so SelectedChannels should then hold ai0 and ai2
            // in card order.
            cards.RaiseSelectionChanged(new[] { cards.Cards[0], cards.Cards[2] });
            Assert.Equal(new[] { "ai0", "ai2" }, instrument.SelectedChannels.Cast<ISelectableItemViewModel>().Select(c => c.Name.CurrentValue));
            Assert.Equal(new[] { true, false, true }, cards.Cards.Select(card => card.IsSelected));
            // The test expects one IsSelected notification from each of the three cards, ai1
            // included, not just from the two whose selection changed.
            Assert.Equal(3, told.Count(name => name == "IsSelected"));

            // A null selection counts as selecting nothing: it must empty SelectedChannels rather
            // than fail.
            cards.RaiseSelectionChanged(null);
            Assert.Empty(instrument.SelectedChannels);
        }

        [Fact]
        public void CardsFollowTheInstrumentsItemsAndTheirNames()
        {
            var instrument = InstrumentWith("ai0");
            var cards = new MinimalCards(instrument);
            var added = Channel("ai1");
            instrument.SelectableItems.Add(added);
            // After the add and the removal of the original item, only ai1 remains, and the cards
            // must show exactly that.
            instrument.SelectableItems.RemoveAt(0);
            Assert.Equal(new[] { "ai1" }, cards.Cards.Select(card => card.Label));
            // The count of 2 is checked again after the replace, clear and re-add below, so that
            // churn in the items must leave it unchanged.
            Assert.Equal(2, instrument.AttributeActionLists.Count);

            string told = null;
            cards.Cards[0].PropertyChanged += (sender, e) => told = e.PropertyName;
            // Reporting the model attributes behind ai1's name as changed must make its card raise
            // Label.
            instrument.NotifyChangedAttributes(((IViewModelAttribute)added.Name).GetModelAttributes().ToArray());
            Assert.Equal("Label", told);

            // Assigning by index is a replacement, which the cards must follow just as they follow
            // a remove plus an add.
            instrument.SelectableItems[0] = Channel("ai3");
            Assert.Equal(new[] { "ai3" }, cards.Cards.Select(card => card.Label));
            instrument.SelectableItems.Clear();
            instrument.SelectableItems.Add(added);
            Assert.Equal(new[] { "ai1" }, cards.Cards.Select(card => card.Label));
            Assert.Equal(2, instrument.AttributeActionLists.Count);

            // After finalization the cards stop following the items, so the added ai2 gets no
            // card.
            instrument.FinalizeViewModel();
            instrument.SelectableItems.Add(Channel("ai2"));
            Assert.Single(cards.Cards);
        }

        [Fact]
        public void TheDiagnosticViewListsTheDevicesFoundWhileItIsOpen()
        {
            var devices = new UnifiedDeviceManager();
            devices.Devices.Add(new DeviceDescriptor("Dev1"));
            var host = new CompositionHost(new TypeCatalog());
            // The manager is exported into the host's container because the view model is given
            // only the host.
            host.Container.ComposeExportedValue(devices);
            var viewModel = new UnifiedDeviceManagerDiagnosticViewModel(host);

            viewModel.InitializeViewModel();
            devices.AddDevices(new[] { new DeviceDescriptor("Dev2") });
            // Devices[0] is Dev1 here, since Dev2 was appended after it; only Dev2 should remain
            // listed.
            devices.RemoveDevices(new[] { devices.Devices[0] });
            Assert.Equal(new[] { "Dev2" }, viewModel.DiscoveredDevices.Select(d => d.FirstDeviceCreationInformation.DeviceName));

            // After finalizing, Dev3's addition must not reach the list, which keeps its single
            // Dev2.
            viewModel.FinalizeViewModel();
            devices.AddDevices(new[] { new DeviceDescriptor("Dev3") });
            Assert.Single(viewModel.DiscoveredDevices);
        }

        [Fact]
        public void TableNumbersEqualInValueAreEqualAndOrderByValue()
        {
            Assert.Equal(new TableDataMockNumericValue(new Number(2.5)), new TableDataMockNumericValue(new Number(2.5)));
            Assert.NotEqual(new TableDataMockNumericValue(new Number(2.5)), new TableDataMockNumericValue(new Number(3.0)));
            // Compares 2 with 10 as numbers, so 2 sorts first; a text comparison of "2" and "10"
            // would put "10" first.
            Assert.True(new TableDataMockNumericValue<int>(new Number<int>(2)).CompareTo(new Number<int>(10)) < 0);
            Assert.True(new TableDataMockNumericValue<int>(new Number<int>(10)).CompareTo(new Number<int>(2)) > 0);
        }

        /// <summary>
        /// Stub double-valued table number with a fixed 0 to 10 range in volts and no formatter or
        /// coercion; only the value differs between instances.
        /// </summary>
        private sealed class Number : ITableDataNumericValue
        {
            public Number(double value)
            {
                TableDataNumericValue = value;
            }

            public object TableDataNumericValue { get; set; }

            public object TableDataNumericDefaultValue => 0.0;

            public object TableDataNumericMaximumValue => 10.0;

            public object TableDataNumericMinimumValue => 0.0;

            public string FormattedUnits => "V";

            public IValueFormatter TableDataValueFormatter => null;

            public NumericCoercionMode TableDataNumericCoercionMode => NumericCoercionMode.None;
        }

        /// <summary>
        /// Generic stub whose default and bounds are all default(T); only Value carries data.
        /// </summary>
        private sealed class Number<T> : ITableDataNumericValue<T>
        {
            public Number(T value)
            {
                Value = value;
            }

            public T Value { get; set; }

            public T DefaultValue => default;

            public T MaximumValue => default;

            public T MinimumValue => default;

            public string FormattedUnits => string.Empty;

            public IValueFormatter ValueFormatter => null;

            public NumericCoercionMode NumericCoercionMode => NumericCoercionMode.None;
        }
    }
}
