/*
 * A list that remembers one selected position, plus extension methods that select, sort, list and
 * look up items by their Id or Name. The selection is stored as an index and not as an item, so
 * sorting, inserting or removing items changes which item SelectedItem returns without changing
 * the index. Every Select* method ends in SelectItemByIndex, which decides whether the selection
 * changed.
 */
using System.Collections.Generic;

namespace Dravinor.Collections
{
    public class SelectionList<ItemType> : List<ItemType>
    {
        /// <summary>
        /// Bounds are checked at read time, so if items were removed and the stored index now falls
        /// at or beyond Count, this yields default instead of throwing.
        /// </summary>
        public ItemType SelectedItem => selectedIndex >= 0 && selectedIndex < Count ? this[selectedIndex] : default;
        /// <summary>
        /// Compares the selected item with default, so a default-valued item at a valid index
        /// counts as not selected, for example the value 0 in a SelectionList&lt;int&gt;.
        /// </summary>
        public bool HasSelected => !EqualityComparer<ItemType>.Default.Equals(SelectedItem, default);

        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// Any out-of-range index, including -1, clears the selection. Returns true only when the
        /// stored index actually changes: with Count 3 and index 1 selected, SelectItemByIndex(5)
        /// stores -1 and returns true, and calling it again returns false.
        /// </summary>
        public bool SelectItemByIndex(int index)
        {
            int validatedIndex = index >= 0 && index < Count ? index : -1;
            if (validatedIndex != this.selectedIndex)
            {
                this.selectedIndex = validatedIndex;
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public static class SelectionListExtensions
    {
        /// <summary>
        /// Selects the first item whose Id matches with ==. A null id or no match clears the
        /// selection via index -1, and the result tells whether the selection changed.
        /// </summary>
        public static bool SelectItemById<T>(this SelectionList<T> selectableList, string id)
        where T : Dravinor.Base.IHasId
        {
            int selectedIndex = -1;
            if (id != null)
            {
                for (int i = 0; i < selectableList.Count; i++)
                {
                    if (selectableList[i].Id == id)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }
            return selectableList.SelectItemByIndex(selectedIndex);
        }


        /// <summary>
        /// string.CompareTo uses a culture-sensitive comparison. The selected index is not
        /// adjusted, so after sorting it may point at a different item.
        /// </summary>
        public static void SortById<T>(this SelectionList<T> selectableList, bool ascending = true)
        where T : Dravinor.Base.IHasId
        {
            if (ascending)
            {
                selectableList.Sort((a, b) => a.Id.CompareTo(b.Id));
            }
            else
            {
                selectableList.Sort((a, b) => b.Id.CompareTo(a.Id));
            }
        }

        /// <summary>
        /// Ids come back in the list's current order.
        /// </summary>
        public static List<string> ListItemIds<T>(this SelectionList<T> selectableList)
        where T : Dravinor.Base.IHasId
        {
            List<string> ids = new List<string>();
            foreach (var item in selectableList)
            {
                ids.Add(item.Id);
            }
            return ids;
        }

        /// <summary>
        /// Returns the first match, or default when none matches. A null id matches nothing,
        /// because string.Equals(null) is false.
        /// </summary>
        public static T GetItemById<T>(this SelectionList<T> selectableList, string id)
        where T : Dravinor.Base.IHasId
        {
            foreach (var item in selectableList)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            return default;
        }

        /// <summary>
        /// Same as SelectItemById, matching on Name.
        /// </summary>
        public static bool SelectItemByName<T>(this SelectionList<T> selectableList, string name)
        where T : Dravinor.Base.IHasName
        {
            int selectedIndex = -1;
            if (name != null)
            {
                for (int i = 0; i < selectableList.Count; i++)
                {
                    if (selectableList[i].Name == name)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }
            return selectableList.SelectItemByIndex(selectedIndex);
        }

        /// <summary>
        /// Culture-sensitive ordering by Name; like SortById, it leaves the selected index
        /// unchanged.
        /// </summary>
        public static void SortByName<T>(this SelectionList<T> selectableList, bool ascending = true)
        where T : Dravinor.Base.IHasName
        {
            if (ascending)
            {
                selectableList.Sort((a, b) => a.Name.CompareTo(b.Name));
            }
            else
            {
                selectableList.Sort((a, b) => b.Name.CompareTo(a.Name));
            }
        }

        /// <summary>
        /// Names come back in the list's current order.
        /// </summary>
        public static List<string> ListItemNames<T>(this SelectionList<T> selectableList)
        where T : Dravinor.Base.IHasName
        {
            List<string> ids = new List<string>();
            foreach (var item in selectableList)
            {
                ids.Add(item.Name);
            }
            return ids;
        }

        /// <summary>
        /// First item whose Name equals name, or default when none does.
        /// </summary>
        public static T GetItemByName<T>(this SelectionList<T> selectableList, string name)
        where T : Dravinor.Base.IHasName
        {
            foreach (var item in selectableList)
            {
                if (item.Name.Equals(name))
                {
                    return item;
                }
            }
            return default;
        }
    }
}
