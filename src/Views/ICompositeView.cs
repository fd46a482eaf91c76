namespace Dravinor.Views
{
    /// <summary>
    /// A view that places the views of its controller's children inside itself and listens to
    /// their events.
    /// </summary>
    public interface ICompositeView
    {
        void AddSubView(View subView);
        void RegisterSubviewEvents(View subView);
    }
}
