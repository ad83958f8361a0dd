namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Is told of the containers and panels added to or removed from a unified task's layout.
    /// </summary>
    public interface ILayoutInformationChangeObserver
    {
        void OnContainerAdded(ColumnLayoutInformation parent, ContainerLayoutInformation containerLayoutInformation);

        void OnContainerRemoved(ColumnLayoutInformation parent, ContainerLayoutInformation containerLayoutInformation);

        void OnItemAdded(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation);

        void OnItemRemoved(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation);
    }
}
