namespace Dravinor.ViewModels
{
    /// <summary>
    /// A view model that edits a copy of its model: the edits are applied to the original or reset
    /// to it.
    /// </summary>
    public interface IOverridableViewModel
    {
        bool IsEdited { get; }
        void ResetEditedValues();
        void ApplyEditedValues();
    }
}
