/*
 * Holds the gallery's view state: filters, sort flags, search text, the active menu, a collapsed
 * flag and an enabled flag. Observers are notified through RegisterChange when the menu, the
 * collapse state or the enabled state is set.
 */
using System;
using Dravinor.Base;
using Dravinor.Data;

namespace Dravinor
{
    public class GallerySceneData : Observable
    {
        private bool enable;
        public AssetType FilterOptions { get; set; }
        public AssetSubType SubTypeFilterOptions { get; set; }
        public bool DoesSortProjectsByName { get; set; }
        public bool DoesSortProjectsByTypeCount { get; set; } = true;
        public bool IsTypeSortAscEnabled { get; set; } = true;
        public bool IsNameSortAscEnabled { get; set; } = true;
        public string SearchString { get; set; } = String.Empty;
        public Menus _activeMenu;
        public Menus ActiveMenu
        {
            set
            {
                // Notifies only on an actual change, and writing the public field directly skips
                // notification.
                if(_activeMenu != value)
                {
                    _activeMenu = value;
                    RegisterChange();
                }
            }
            get => _activeMenu;
        }
        public bool isCollapsed;
        /// <summary>
        /// Always notifies, since each call flips the value.
        /// </summary>
        public void ToggleCollapsed() { isCollapsed = !isCollapsed; RegisterChange(); }
        public void SetCollapsed(bool value)
        {
            if (isCollapsed != value)
            {
                isCollapsed = value;
                RegisterChange();
            }
        }

        public enum Menus
        {
            PROJECTS,
            ASSESSMENT,
            CURRICULA
        }

        /// <summary>
        /// Notifies even when the value is unchanged, unlike ActiveMenu and SetCollapsed.
        /// </summary>
        public void SetEnabled(bool enable)
        {
            this.enable = enable;
            RegisterChange();
        }

        public bool GetEnabled()
        {
            return enable;
        }
    }
}
