// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System.Linq;

namespace Caliburn.Micro
{
    /// <summary>A screen that conducts one active item, activated and deactivated with the conductor.</summary>
    public abstract class ConductorBaseWithActiveItem<T> : Screen where T : class
    {
        private T _activeItem;

        /// <summary>The active item; setting it calls ActivateItem.</summary>
        public T ActiveItem
        {
            get { return _activeItem; }
            set { ActivateItem(value); }
        }

        internal virtual bool KeepsItems
        {
            get { return false; }
        }

        /// <summary>
        /// Makes the item the active one: the previous one is deactivated (closed unless the
        /// conductor keeps its items), the new one is activated when the conductor is active.
        /// </summary>
        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(_activeItem))
            {
                if (IsActive)
                {
                    (item as IActivate)?.Activate();
                }
                return;
            }
            (_activeItem as IDeactivate)?.Deactivate(!KeepsItems);
            EnsureItem(item);
            if (IsActive)
            {
                (item as IActivate)?.Activate();
            }
            _activeItem = item;
            NotifyOfPropertyChange(() => ActiveItem);
        }

        /// <summary>Makes sure the item belongs to the conductor before it becomes active.</summary>
        protected virtual void EnsureItem(T item)
        {
        }

        protected override void OnActivate()
        {
            (ActiveItem as IActivate)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (ActiveItem as IDeactivate)?.Deactivate(close);
        }
    }

    /// <summary>Conducts a single item, closing the previous one.</summary>
    public class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        /// <summary>Conductors of a collection of items.</summary>
        public class Collection
        {
            /// <summary>Holds many items, one of them active; the others stay open but deactivated.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                private readonly BindableCollection<T> _items = new BindableCollection<T>();

                /// <summary>The conducted items; an activated item is added.</summary>
                public BindableCollection<T> Items
                {
                    get { return _items; }
                }

                internal override bool KeepsItems
                {
                    get { return true; }
                }

                protected override void EnsureItem(T item)
                {
                    if (item != null && !_items.Contains(item))
                    {
                        _items.Add(item);
                    }
                }

                protected override void OnDeactivate(bool close)
                {
                    base.OnDeactivate(close);
                    if (close)
                    {
                        foreach (var item in _items.OfType<IDeactivate>().ToList())
                        {
                            item.Deactivate(true);
                        }
                        _items.Clear();
                    }
                }
            }
        }
    }
}
