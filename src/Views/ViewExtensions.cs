/*
 * Maps a boolean onto the view's virtual Show or Hide, so subclass overrides take effect.
 */
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public static class ViewExtensions
    {
        public static void SetVisible(this View view, bool visible)
        {
            if (visible)
                view.Show();
            else 
                view.Hide();
        }
        
    }
}
