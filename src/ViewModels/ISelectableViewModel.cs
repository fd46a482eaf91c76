namespace Dravinor.ViewModels
{
    /// <summary>
    /// A view model that can be the selected one of its kind.
    /// </summary>
    public interface ISelectableViewModel
    {
        bool IsSelected { get; set; }
    }
}
