using System;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>Mediates storing interactive document task view model property changes to the task and vice versa.</summary>
    public sealed class TaskMediator : IDisposable, IModelObserver
    {
        /// <summary>Mediates between the source model task and the instrument view model.</summary>
        /// <param name="task">The task</param>
        public TaskMediator(TaskDefinition task)
        {
            // A null task leaves the mediator unattached; the model observer and transaction
            // methods then depend on a task being set.
            if (task != null)
            {
                this.task = task;
                this.notificationManager = this.task.TransactionManager.NotificationManager;
                // Registers for task property changes so task edits flow to the view model;
                // Dispose must remove this registration.
                this.notificationManager?.AddObserver(this.task, this);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (this.instrumentViewModel != null)
            {
                // Unhook the view model first so no further view changes try to write into a task
                // being released.
                this.instrumentViewModel.PropertyChanged -= this.InstrumentViewModelPropertyChanged;
                this.instrumentViewModel = null;
            }

            if (this.task != null)
            {
                if (this.notificationManager != null)
                {
                    this.notificationManager.RemoveObserver(this.task, this);
                    this.notificationManager = null;
                }

                this.task = null;
            }
        }

        /// <inheritdoc/>
        public void ModelPropertyChanged(
            Element modelElement,
            string propertyName,
            TransactionItem transactionItem)
        {
            // Update instrument view model properties to reflect task property changes; with no
            // view model yet there is nothing to update.
            if (this.instrumentViewModel == null)
            {
                return;
            }

            if (propertyName == "Configuration")
            {
                // The comparison guard stops an endless echo: setting the view model raises
                // PropertyChanged, which calls back into this mediator, where the now equal values
                // cause no new transaction.
                if (this.instrumentViewModel.Configuration != this.task.Configuration)
                {
                    this.instrumentViewModel.Configuration = this.task.Configuration;
                }
            }

            if (propertyName == "DeviceList")
            {
                if (this.instrumentViewModel.DeviceList != this.task.DeviceList)
                {
                    this.instrumentViewModel.DeviceList = this.task.DeviceList;
                }
            }
        }

        /// <inheritdoc/>
        public void ComponentAdded(
            Element owner,
            Element newComponent,
            int insertedAtIndex,
            TransactionItem transactionItem)
        {
        }

        /// <inheritdoc/>
        public void ComponentRemoved(
            Element owner,
            Element oldComponent,
            TransactionItem transactionItem)
        {
        }

        /// <inheritdoc/>
        public bool ModelDetached(Element modelElement)
        {
            return true;
        }

        /// <summary>
        /// Updates the instrument view model instance and raise the PropertyChanged events when model values are changed.
        /// </summary>
        /// <param name="newInstrumentViewModel">The new instrument view model that will be property changed observed by this mediator.</param>
        public void UpdateInstrumentViewModel(IInstrumentViewModel newInstrumentViewModel)
        {
            // Reassigning the same instance returns early, so its handler is not attached twice.
            if (newInstrumentViewModel == this.instrumentViewModel)
            {
                return;
            }

            if (this.instrumentViewModel != null)
            {
                this.instrumentViewModel.PropertyChanged -= this.InstrumentViewModelPropertyChanged;
            }

            this.instrumentViewModel = newInstrumentViewModel;

            if (this.instrumentViewModel != null)
            {
                this.instrumentViewModel.PropertyChanged += this.InstrumentViewModelPropertyChanged;
            }
        }

        /// <summary>Executes a transaction to set the task property value.</summary>
        /// <param name="property">The property name.</param>
        /// <param name="taskPropertyValue">This should always be the associated task source model property value.</param>
        /// <param name="instrumentViewModelPropertyValue">This should always be the associated instrument view model property value.</param>
        /// <param name="setTaskPropertyValue">This should set the associated source model task property value.</param>
        private void ExecuteTransactionForTaskProperty(
            string property,
            string taskPropertyValue,
            string instrumentViewModelPropertyValue,
            Action<string> setTaskPropertyValue)
        {
            // Equal values start no transaction, which also breaks the loop with
            // ModelPropertyChanged.
            if (taskPropertyValue != instrumentViewModelPropertyValue)
            {
                //// We don't want to mark the transaction as "document dirtying" when the
                //// current value is null, empty or an empty JSON object.
                var purpose = string.IsNullOrEmpty(taskPropertyValue) || taskPropertyValue.Equals("{}") ?
                    TransactionPurpose.NonDirtying :
                    TransactionPurpose.User;
                using (var transaction = this.task.TransactionManager.BeginTransaction(property, purpose))
                {
                    setTaskPropertyValue.Invoke(instrumentViewModelPropertyValue);
                    transaction.Commit();
                }
            }
        }

        /// <summary>Executes a transaction to set the task property value.</summary>
        /// <param name="property">The property name.</param>
        /// <param name="taskPropertyValue">This should always be the associated task source model property value.</param>
        /// <param name="instrumentViewModelPropertyValue">This should always be the associated instrument view model property value.</param>
        /// <param name="setTaskPropertyValue">This should set the associated source model task property value.</param>
        private void ExecuteTransactionForTaskProperty(
            string property,
            bool taskPropertyValue,
            bool instrumentViewModelPropertyValue,
            Action<bool> setTaskPropertyValue)
        {
            if (taskPropertyValue != instrumentViewModelPropertyValue)
            {
                // Boolean changes are always user edits and always mark the document dirty.
                using (var transaction = this.task.TransactionManager.BeginTransaction(property, TransactionPurpose.User))
                {
                    setTaskPropertyValue.Invoke(instrumentViewModelPropertyValue);
                    transaction.Commit();
                }
            }
        }

        private void InstrumentViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
            {
                this.ExecuteTransactionForTaskProperty(
                    e.PropertyName,
                    this.task.Configuration,
                    this.instrumentViewModel.Configuration,
                    (value) => this.task.Configuration = value);
            }
            else if (e.PropertyName == "DeviceList")
            {
                this.ExecuteTransactionForTaskProperty(
                    e.PropertyName,
                    this.task.DeviceList,
                    this.instrumentViewModel.DeviceList,
                    (value) => this.task.DeviceList = value);
            }
            else if (e.PropertyName == "IsStopped")
            {
                this.ExecuteTransactionForTaskProperty(
                    e.PropertyName,
                    this.task.IsStopped,
                    this.instrumentViewModel.IsStopped,
                    (value) => this.task.IsStopped = value);
            }
        }

        private TaskDefinition task;
        private IInstrumentViewModel instrumentViewModel;
        private IModelNotificationManager notificationManager;
    }
}
