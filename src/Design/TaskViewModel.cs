/*
 * View model for a task document. ShouldRestrictDesiredSize raises a change notification only when
 * its value actually changes. Both command content hooks are empty. As a weighted service it
 * reports 0.5 for every type and never marks a request handled. Initialize just delegates to the
 * instrument view model.
 */
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Represents the view model of a task document.
    /// </summary>
    public sealed class TaskViewModel : BaseDocumentEditControlViewModel, IProvideCommandContent, IChainedService, IWeightedService
    {
        /// <inheritdoc />
        public string EditingContext => GetType().FullName;

        private bool _shouldRestrictDesiredSize;

        public bool ShouldRestrictDesiredSize
        {
            get => _shouldRestrictDesiredSize;
            set
            {
                if (_shouldRestrictDesiredSize != value)
                {
                    _shouldRestrictDesiredSize = value;
                    NotifyPropertyChanged(nameof(ShouldRestrictDesiredSize));
                }
            }
        }

        /// <inheritdoc />
        public void CreateCommandContent(ICommandPresentationContext context)
        {
        }

        /// <inheritdoc />
        public void GetEditingContexts(ICommandPresentationContext context)
        {
        }

        /// <inheritdoc />
        public double GetWeight<T>()
        {
            // The same weight is returned whatever T is.
            return 0.5;
        }

        /// <inheritdoc />
        public bool GetHandled<T>()
        {
            return false;
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            InstrumentViewModel.Initialize();
        }
    }
}
