using NationalInstruments.SourceModel.Envoys;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Locks changes to the document (e.g. Push settings from other instruments) while the task is running.
    /// </summary>
    public sealed class TaskLockDocumentService : EnvoyService, ILockDocument, INotifyPropertyChanged
    {
        private bool isLocked;

        /// <summary>
        /// Event raised when a property of this TaskLockDocumentService instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets value indicating if document is locked or not. When changed, will raise PropertyChanged event.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }

            set
            {
                // The event is raised only on an actual change, so repeated locks stay silent.
                if (this.isLocked != value)
                {
                    this.isLocked = value;
                    NotifyPropertyChanged(nameof(this.IsLocked));
                }
            }
        }

        /// <summary>
        /// Gets value indicating if document can be deleted or not.
        /// </summary>
        public bool CanDeleteLockedDocument
        {
            // Delete, rename and move are all blocked exactly while the document is locked.
            get { return !this.IsLocked; }
        }

        /// <summary>
        /// Gets value indicating if document can be renamed or not.
        /// </summary>
        public bool CanRenameLockedDocument
        {
            get { return !this.IsLocked; }
        }

        /// <summary>
        /// Gets value indicating if document can be moved or not.
        /// </summary>
        public bool CanMoveLockedDocument
        {
            get { return !this.IsLocked; }
        }
         
        /// <summary>
        /// Locks the document.
        /// </summary>
        public void LockDocument()
        {
            this.IsLocked = true;
        }

        /// <summary>
        /// Unlocks the document.
        /// </summary>
        public void UnlockDocument()
        {
            this.IsLocked = false;
        }

        /// <summary>
        /// Will raise PropertyChanged event for subscribers to be notified of a property update.
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    } 
    /// <summary>
    /// The service is created per Task envoy, and its export type lets callers query it directly.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(TaskLockDocumentService))]
    [ProvidedInterface(typeof(ILockDocument))]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
    internal class TaskLockDocumentServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new TaskLockDocumentService();
        }
    }
}
