namespace Dravinor.UIComponent
{
    /// <summary>
    /// A control with a narrow, collapsed form that the sidebar switches for all its children.
    /// </summary>
    public interface ICollapsible
    {
        bool IsCollapsed { get; set; }
    }
}
