using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// An extension allowing for the displaying of the value of an <see cref="ITimestampViewModelAttribute"/>
    /// </summary>
    public sealed class TimestampViewModelAttributeContentFactory : BaseModelAttributeContentFactory<ITimestampViewModelAttribute>
    {
        /// <summary>
        /// Construct a new <see cref="TimestampViewModelAttributeContentFactory"/> object.
        /// </summary>
        public TimestampViewModelAttributeContentFactory()
        {
        }
    }
}
