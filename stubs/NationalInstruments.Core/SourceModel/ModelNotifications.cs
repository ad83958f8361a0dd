// Stands in for the host framework's model notifications (NationalInstruments.SourceModel): observers registered for an
// element hear of its changed properties and its added and removed components once a transaction that changed them
// is committed, undone or redone.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.SourceModel
{
    public interface IModelObserver
    {
        void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem);

        void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem);

        void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem);

        bool ModelDetached(Element modelElement);
    }

    public interface IModelNotificationManager
    {
        void AddObserver(Element element, IModelObserver observer);

        void RemoveObserver(Element element, IModelObserver observer);
    }

    internal sealed class ModelNotificationManager : IModelNotificationManager
    {
        private readonly Dictionary<Element, List<IModelObserver>> observers = new Dictionary<Element, List<IModelObserver>>();

        public ModelNotificationManager(TransactionManager transactionManager)
        {
            transactionManager.TransactionCommitted += (sender, e) => Notify(e.Transactions);
        }

        public void AddObserver(Element element, IModelObserver observer)
        {
            if (!observers.TryGetValue(element, out var list))
            {
                observers[element] = list = new List<IModelObserver>();
            }
            list.Add(observer);
        }

        public void RemoveObserver(Element element, IModelObserver observer)
        {
            if (observers.TryGetValue(element, out var list))
            {
                list.Remove(observer);
            }
        }

        private void Notify(IEnumerable<TransactionItem> items)
        {
            foreach (var item in items.Where(i => i.TargetElement != null && observers.ContainsKey(i.TargetElement)).ToList())
            {
                foreach (var observer in observers[item.TargetElement].ToList())
                {
                    if (!(item is ComponentTransactionItem componentItem))
                    {
                        observer.ModelPropertyChanged(item.TargetElement, item.PropertyName, item);
                    }
                    else if (componentItem.Component.Parent == item.TargetElement)
                    {
                        observer.ComponentAdded(item.TargetElement, componentItem.Component, item.TargetElement.Components.ToList().IndexOf(componentItem.Component), item);
                    }
                    else
                    {
                        observer.ComponentRemoved(item.TargetElement, componentItem.Component, item);
                    }
                }
            }
        }
    }
}
