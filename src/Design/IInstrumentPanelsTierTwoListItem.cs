using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// One item of a tier two view: the settings it shows, those that scroll and those that stay in place.
    /// </summary>
    public interface IInstrumentPanelsTierTwoListItem
    {
        /// <summary>Gets the identifier a tier two button names to select this item.</summary>
        string UniqueIdentifier { get; }

        /// <summary>Gets a value indicating whether the item is shown.</summary>
        bool IsVisible { get; }

        /// <summary>Gets what makes the attributes shown in the scrollable part.</summary>
        Func<IEnumerable<IViewModelAttribute>> ViewModelAttributeListCreator { get; }

        /// <summary>Gets what makes the attributes shown in the part that does not scroll.</summary>
        Func<IEnumerable<IViewModelAttribute>> NonScrollableViewModelAttributeListCreator { get; }

        /// <summary>Gets a value indicating whether the part that does not scroll is above the scrollable one.</summary>
        bool DisplayNonScrollableItemsOnTop { get; }
    }
}
