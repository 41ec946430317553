/*
 * Shows a data list as one display object per entry inside a holder sprite, and tracks which
 * entries are selected. Setting DataSource sets ItemCount, which raises ItemCountSet and calls
 * DisplayList. DisplayList sends every current holder child back to a shared pool. It then builds
 * items through CreateItemFunction and fills them through SetItem. The default factory picks a
 * type from data-type bindings or falls back to ItemType. Touch handlers find an item's data index
 * from its child position in the holder. Selection lives in selectedIndexes in the order entries
 * were picked, capped by MaxSelectableItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Estimators;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Providers;
using Ixtarex.Engine.UI.Utils;
using Ixtarex.Engine.Math;
using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Controls
{
    public class ListView : ContainerControl, IList
    {
        /// <summary>
        /// The default factory passes args straight on to the pool as constructor arguments, but
        /// AddDisplayItem calls the factory with the index only.
        /// </summary>
        public delegate DisplayObject CreateItemDelegate(int itemIndex, params object[] args);

        /// <summary>
        /// Returned by SelectedIndex when nothing is selected; it is a different value from the -1
        /// that RemoveItem and RefreshItem use to mean "not found".
        /// </summary>
        public static readonly int INVALID_INDEX = int.MinValue;

        private UILayout layout;

        protected int itemCount = 0;
        protected IDataListSource dataSource;

        public CreateItemDelegate CreateItemFunction;

        protected Sprite holder;

        /// <summary>
        /// Items go back here in RemoveItem and come out again in DefaultCreateItemFunction and for
        /// placeholders, so one display object can serve different indexes over time.
        /// </summary>
        private DisplayObjectsPool<DisplayObject> itemsPool = new DisplayObjectsPool<DisplayObject>();

        //Binding classes
        private Dictionary<Type, Type> itemTypeByDataType = new Dictionary<Type, Type>();

        [Category("Layout")]
        public override ILayout Layout
        {
            get { return layout as ILayout; }
            // The value is cast with as, so an ILayout that is not a UILayout is stored as null.
            set { layout = value as UILayout; TryUpdateLayout(); }
        }

        /// <summary>
        /// Gets and sets the number of items
        /// </summary>
        [TemplateIgnore(true)]
        public int ItemCount
        {
            get { return itemCount; }
            set
            {
                // Every assignment rebuilds the whole display list, even when the count does not
                // change.
                itemCount = value;
                OnItemCountSet();
            }
        }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public IDataListSource DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                var previous = dataSource;
                dataSource = value;
                // The base hook ignores the previous source and sets ItemCount to the new source's
                // Count, or 0 for null, which clears the holder.
                OnDataSourceChange(dataSource, previous);
            }
        }

        /// <summary>
        /// Gets or sets the MaxSelectableItems property
        /// </summary>
        public int MaxSelectableItems { get; set; } = 1;
        [TemplateIgnore(true)]
        [Browsable(false)]
        public int[] SelectedIndexes
        {
            get
            {
                // Returns a copy, so changing the array does not change the selection or raise any
                // events.
                return selectedIndexes.ToArray();
            }
            set { SetSelectedIndexes(value); }
        }
        [TemplateIgnore(true)]
        [Browsable(false)]
        public int SelectedIndex
        {
            // The first entry is the oldest one still selected, because new selections are
            // appended.
            get { return (selectedIndexes.Count > 0) ? selectedIndexes[0] : INVALID_INDEX; }
            // Replaces the whole selection; a negative value only clears it.
            set { SetSelectedIndexes(new[] { value }); }
        }
        /// <summary>
        /// Gets or sets the DeselectWhenSelected property
        /// </summary>
        public bool DeselectWhenSelected { get; set; }
        public bool DeselectOldest { get; set; } = true;
        /// <summary>
        /// Kept in selection order, and index 0 is the one DeselectOldest evicts. Writing to this
        /// public list directly skips the select and deselect events.
        /// </summary>
        public List<int> selectedIndexes = new List<int>();
        protected List<int> deselectedIndexes = new List<int>();

         public event EventHandler ItemCountSet;
        public event ItemCreatedDelegate ItemCreated;
        public event ItemDisposedDelegate ItemDisposed;
        public event ItemDataDelegate ItemData;
        public event ItemHoldDelegate ItemHold;
        public event ItemSelectDelegate ItemSelect;
        public event ItemDeselectDelegate ItemDeselect;
        public event ItemTapDelegate ItemTap;
        public event ItemTapDelegate ItemTouchEnd;
        /// <summary>
        /// Gets or sets the type of item created when get click event
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        public Type ItemType { get; private set; }
        /// <summary>
        /// Gets and sets the default item sprite shown when creating new items
        /// </summary>
        [Category("Sprites")]
        [TemplateIgnore(true)]
        public DisplayObject DefaultItemSprite
        {
            get
            {
                return GetSprite("DefaultItemSprite");
            }
            set
            {
                SetSprite(value, "DefaultItemSprite");
            }
        }

        public ListView() : this(null)
        {
        }

        public ListView(Type itemType)
        {
            ItemType = itemType;
            MaxSelectableItems = 1;
            Init();
        }
        protected override IEnumerable<string> GetManagedSpritesNames()
        {
            return base.GetManagedSpritesNames().Concat(new string[]
            {
                "DefaultItemSprite",
            });
        }
        protected virtual void Init()
        {
            // OnChildAdded can later swap this holder for another child named "holder".
            holder = new ItemsHolder();
            holder.Name = "holder";
            AddChild(holder);

            // AddDisplayItem compares CreateItemFunction against a delegate built from this same
            // method to decide whether a fallback is worth trying.
            CreateItemFunction = new CreateItemDelegate(DefaultCreateItemFunction);
            ChildAdded += OnChildAdded;
        }

        protected virtual void OnDataSourceChange(IDataListSource dataSource, IDataListSource previousDataSource)
        {
            ItemCount = dataSource != null ? dataSource.Count : 0;
        }

        /// <summary>
        /// When some other Sprite named "holder" is added as a child, it replaces the current
        /// holder. The old holder is removed along with any items it still held.
        /// </summary>
        private void OnChildAdded(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
        {
            //WARNING Hack just to check is the list is the expected one
            if (eventArgs.Child.Name == "holder" && eventArgs.Child != holder && eventArgs.Child is Sprite)
            {
                if (holder != null)
                {
                    RemoveChild(holder);
                }
                holder = eventArgs.Child as Sprite;
            }
        }

        protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
        {
            base.OnManagedSpriteAdded(sprite, spriteName);
            if (spriteName == "DefaultItemSprite")
            {
                // Only the sprite's runtime type is used, as ItemType for entries with no matching
                // binding; the sprite itself is hidden.
                ItemType = sprite.GetType();
                sprite.Visible = false;
            }
        }

        /// <summary>
        /// The first binding for a data type wins; later calls for the same data type are ignored.
        /// </summary>
        public void BindItemTypeToDataType<T>(Type dataType) where T : DisplayObject
        {
            if (itemTypeByDataType.ContainsKey(dataType))
            {
                return;
            }
            itemTypeByDataType[dataType] = typeof(T);
        }

        /// <summary>
        /// A null result tells AddDisplayItem that no item could be made, and DisplayList then puts
        /// a placeholder at that index.
        /// </summary>
        public virtual DisplayObject DefaultCreateItemFunction(int itemIndex, params object[] args)
        {
            Type type = DefaultGetItemType(itemIndex);
            if (type == null)
            {
                return null;
            }
            return itemsPool.GetObject(type, args);
        }

        internal virtual void RemoveItem(DisplayObject item, int itemIndex = -1)
        {
            if (itemIndex == -1)
            {
                // The index has to be read before the item leaves the holder, because it is the
                // child position.
                itemIndex = GetItemIndex(item);
            }
            itemsPool.FreeObject(item);
            holder.RemoveChild(item);
            if (item is InteractiveObject)
            {
                InteractiveObject interactiveObject = (InteractiveObject)item;
                // Unhooking stops a pooled item from raising touch events for this list once
                // another owner reuses it.
                interactiveObject.TouchEnd -= OnItemTouchEnd;
                interactiveObject.TouchTap -= OnItemTap;
                interactiveObject.TouchHold -= OnItemHold;
            }
            if (ItemDisposed != null)
            {
                ItemDisposed(this, new ListViewItemEventArgs(itemIndex) { DisplayItem = item });
            }
        }

        public virtual Type DefaultGetItemType(int itemIndex)
        {
            // With no source, or with null data at the index, the result is ItemType.
            object data = DataSource?.ElementAt(itemIndex);
            Type dataType = data?.GetType();
            if (dataType == null)
            {
                return ItemType;
            }
            // An exact key match is checked first. After that, the first key that is a base type
            // or interface of the data type is used, in dictionary enumeration order. For example,
            // with Animal bound to AnimalView and Dog data, Dog is not a key, but
            // Animal.IsAssignableFrom(Dog) is true, so AnimalView is returned.
            if (itemTypeByDataType.ContainsKey(dataType))
            {
                return itemTypeByDataType[dataType];
            }
            KeyValuePair<Type, Type> pair = itemTypeByDataType.FirstOrDefault((t) => t.Key.IsAssignableFrom(dataType));
            // The default pair has a null key and value, so equality with it means no key matched.
            if (!pair.Equals(default(KeyValuePair<Type, Type>)))
            {
                return pair.Value;
            }
            return ItemType;
        }

        protected virtual DisplayObject AddDisplayItem(int dataIndex)
        {
            DisplayObject displayItem = CreateItemFunction?.Invoke(dataIndex);
            if (displayItem == null)
            {
                //fallback to default items if createItemFunction fails and is overriden
                if (CreateItemFunction != new CreateItemDelegate(DefaultCreateItemFunction))
                {
                    displayItem = DefaultCreateItemFunction(dataIndex);
                }
                if (displayItem == null)
                {
                    return null;
                }
            }

            if (ItemCreated != null)
            {
                ListViewItemEventArgs e = new ListViewItemEventArgs(dataIndex);
                e.DisplayItem = displayItem;
                e.Data = DataSource?.ElementAt(dataIndex);
                ItemCreated(this, e);
            }

            if (displayItem is InteractiveObject)
            {
                InteractiveObject interactiveItem = (InteractiveObject)displayItem;

                // Removing first keeps a pooled item that is still subscribed from getting each
                // handler twice; removing a handler that is not attached does nothing.
                interactiveItem.TouchEnd -= OnItemTouchEnd;
                interactiveItem.TouchTap -= OnItemTap;
                interactiveItem.TouchHold -= OnItemHold;

                interactiveItem.TouchEnd += OnItemTouchEnd;
                interactiveItem.TouchTap += OnItemTap;
                interactiveItem.TouchHold += OnItemHold;
            }

            // Skips the add when the factory returned an object that is already a child of the
            // holder.
            if (displayItem.Parent != holder)
            {
                holder.AddChild(displayItem);
            }
            displayItem.CanSave = false;

            return displayItem;
        }


        /// <summary>
        /// A touch end raises ItemTouchEnd and then updates selection through AddSelectedIndex. Tap
        /// and hold only raise their events.
        /// </summary>
        protected void OnItemTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            InteractiveObject item = (InteractiveObject)touchEvent.CurrentTarget;

            // The index is the item's child position, which matches the data index only while the
            // holder has exactly the children DisplayList added, in order.
            int dataIndex = GetItemIndex(item);
            if (ItemTouchEnd != null)
            {
                ListViewItemEventArgs e = new ListViewItemEventArgs(dataIndex);
                e.DisplayItem = item;
                e.Data = DataSource?.ElementAt(dataIndex);
                ItemTouchEnd(this, e);
            }
            AddSelectedIndex(dataIndex);
        }

        protected void OnItemTap(object sender, TouchEventArgs touchEvent)
        {
            InteractiveObject item = (InteractiveObject)touchEvent.CurrentTarget;

            int dataIndex = GetItemIndex(item);
            if (ItemTap != null)
            {
                ListViewItemEventArgs e = new ListViewItemEventArgs(dataIndex);
                e.DisplayItem = item;
                e.Data = DataSource?.ElementAt(dataIndex);
                ItemTap(this, e);
            }
        }

        protected void OnItemHold(object sender, TouchEventArgs touchEvent)
        {
            InteractiveObject item = (InteractiveObject)touchEvent.CurrentTarget;

            int itemIndex = GetItemIndex(item);
            if (ItemHold != null)
            {
                ListViewItemEventArgs eventArgs = new ListViewItemEventArgs(itemIndex);
                eventArgs.DisplayItem = item;
                eventArgs.Data = DataSource?.ElementAt(itemIndex);
                ItemHold?.Invoke(this, eventArgs);
            }
        }

        protected void OnItemCountSet()
        {
            if (ItemCountSet != null)
            {
                ItemCountSet(this, new EventArgs());
            }
            // Rebuilds all items after listeners have been told about the new count.
            DisplayList();
        }

        public override void UpdateLayout()
        {
            // The holder must be set as the layout's container before the base update runs, so
            // that the layout arranges the items rather than the list itself.
            CustomLayoutHandling();
            Layout?.SuspendLayout();
            base.UpdateLayout();
            Layout?.ResumeLayout();
        }

        internal virtual void CustomLayoutHandling()
        {
            if (Layout != null)
            {
                if (holder is ContainerControl)
                {
                    ContainerControl controlContainer = holder as ContainerControl;
                    controlContainer.AnchorReference = AnchorReference;
                    controlContainer.AnchorBounds = GlobalToLocal(LocalToGlobal(AnchorBounds));
                    controlContainer.SetAnchors(VAnchor, VPadding, HAnchor, HPadding);
                    // A container holder is given the list's anchors and the layout itself.
                    controlContainer.Layout = Layout;
                }
                Layout.Container = holder;
            }
        }

#region Selected index/clicked item indexes
        protected void SetSelectedIndexes(int[] indexes)
        {
            // Entries are cleared oldest first, raising ItemDeselect for each one before any new
            // selection is made.
            while (selectedIndexes.Count > 0)
            {
                int index = selectedIndexes[0];
                selectedIndexes.RemoveAt(0);
                DeselectItemAt(index);
            }
            for (int i = 0; i < indexes.Length; i++)
            {
                // i counts positions in the input, so a negative entry still uses up a slot. For
                // example, with MaxSelectableItems 2 and {-1,3,5}, -1 is skipped, 3 is added, and
                // 5 is dropped because i=2 is not below 2, leaving {3}. Duplicate input values are
                // not filtered out.
                if ((i < MaxSelectableItems) && (indexes[i] >= 0))
                {
                    int index = indexes[i];
                    selectedIndexes.Add(index);
                    SelectItemAt(index);
                }
            }
        }

        protected void AddSelectedIndex(int index)
        {
            // A limit of zero or less turns off touch selection entirely.
            if (MaxSelectableItems <= 0)
            {
                return;
            }
            // An index that is already selected is removed only when DeselectWhenSelected is set;
            // otherwise touching it again changes nothing.
            if (selectedIndexes.Contains(index) && DeselectWhenSelected)
            {
                selectedIndexes.Remove(index);
                DeselectItemAt(index);
                return;
            }

            if (!selectedIndexes.Contains(index))
            {
                if (selectedIndexes.Count < MaxSelectableItems)
                {
                    selectedIndexes.Add(index);
                    SelectItemAt(index);
                    return;
                }
                // With the list full, the oldest entry is swapped out. For example, with a limit
                // of 2, selection [1,4] and a touch on 7, 1 is deselected and 7 is appended,
                // giving [4,7]. Without DeselectOldest the touch is ignored.
                if (DeselectOldest)
                {
                    int deselectedIndex = selectedIndexes[0];
                    selectedIndexes.Remove(deselectedIndex);
                    DeselectItemAt(deselectedIndex);
                    selectedIndexes.Add(index);
                    SelectItemAt(index);
                }
            }
        }

        protected void DeselectItemAt(int index)
        {
            if (ItemDeselect != null)
            {
                ListViewItemEventArgs e = new ListViewItemEventArgs(index);
                // This is null when the index is outside the holder's children, for example after
                // the list has shrunk.
                e.DisplayItem = GetItemByDataIndex(index);
                e.Data = DataSource?.ElementAt(index);
                ItemDeselect(this, e);
            }
        }

        protected void SelectItemAt(int index)
        {
            if (ItemSelect != null)
            {
                ListViewItemEventArgs e = new ListViewItemEventArgs(index);
                e.DisplayItem = GetItemByDataIndex(index);
                e.Data = DataSource?.ElementAt(index);
                ItemSelect(this, e);
            }
        }
#endregion

        protected virtual void SetItem(DisplayObject item, int index)
        {
            // Placeholders stand in for missing items and are never given data.
            if (item == null || item is ItemPlaceholder)
            {
                return;
            }
            object data = dataSource?.ElementAt(index);
            // Only non-null data is pushed into an IListDataHandler, but ItemData is still raised
            // with null data.
            if (item is IListDataHandler && data != null)
            {
                (item as IListDataHandler).SetData(data);
            }
            if (ItemData != null)
            {
                ListViewItemEventArgs eventArgs = new ListViewItemEventArgs(index) { DisplayItem = item, Data = data };
                ItemData?.Invoke(this, eventArgs);
            }
        }

        public virtual void DisplayList()
        {
            // Children are removed from the last one down, so each RemoveItem lookup finds the
            // item at the current end.
            while (holder.NumChildren > 0)
            {
                RemoveItem(holder.GetChildAt(holder.NumChildren - 1));
            }
            for (int i = 0; i < itemCount; i++)
            {
                DisplayObject item = AddDisplayItem(i);
                if (item == null)
                {
                    // Keeps child positions matching data indexes when an entry yields no item.
                    holder.AddChild(itemsPool.GetObject(typeof(ItemPlaceholder)));
                    continue;
                }
                SetItem(item, i);
            }
        }

        /// <summary>
        /// A hidden filler, taken from the pool like real items, so that later holder positions
        /// still line up with data indexes.
        /// </summary>
        private class ItemPlaceholder : Sprite
        {
            public ItemPlaceholder()
            {
                Visible = false;
                CanSave = false;
            }
        }

        public virtual int GetItemIndex(DisplayObject item)
        {
            return holder.GetChildIndex(item);
        }
        /// <summary>
        /// Gets item by its ItemIndex property
        /// </summary>
        /// <param name="index">Index.</param>
        public virtual DisplayObject GetItemByDataIndex(int index)
        {
            if (IsIndexOutOfRange(index))
            {
                return null;
            }
            // The data index is used directly as the holder child position.
            return holder.GetChildAt(index);
        }

        public virtual DisplayObject[] GetDisplayedItems()
        {
            return holder.Children;
        }

        protected bool IsIndexOutOfRange(int index)
        {
            // The range is checked against the holder's children, not against itemCount or the
            // data source.
            return index < 0 || index >= holder.Children.Length;
        }

        public void RefreshItem(DisplayObject item)
        {
            int index = GetItemIndex(item);
            // Items whose index lookup gives -1 are left unchanged.
            if (index != -1)
            {
                SetItem(item, index);
            }
        }

        public void RefreshItems()
        {
            // The index is looked up again for each displayed item, so placeholders are reached
            // but skipped by SetItem.
            foreach (DisplayObject item in GetDisplayedItems())
            {
                RefreshItem(item);
            }
        }

        public void RefreshItemAtIndex(int dataIndex)
        {
            DisplayObject displayObject = GetItemByDataIndex(dataIndex);
            if (displayObject != null)
            {
                SetItem(displayObject, dataIndex);
            }
        }
    }

    public class ItemsHolder : ContainerControl
    {
        public ItemsHolder()
        {
        }
    }

    public class ListViewItemEventArgs : EventArgs
    {
        public int ItemIndex { get; private set; }
        /// <summary>
        /// Only code in this assembly can set Data; ListView fills it from its data source when it
        /// raises an event.
        /// </summary>
        public object Data { get; internal set; }
        public DisplayObject DisplayItem { get; set; }

        public ListViewItemEventArgs(int itemIndex)
        {
            ItemIndex = itemIndex;
        }

    }
    public class ListViewIndexEventArgs : EventArgs
    {
        public int CurrentIndex { get; private set; }
        public int PreviousIndex { get; private set; }

        public ListViewIndexEventArgs(int currentIndex, int previousIndex)
        {
            CurrentIndex = currentIndex;
            PreviousIndex = previousIndex;
        }
    }
}
