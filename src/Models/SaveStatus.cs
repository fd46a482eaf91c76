/*
 * Enumerates save states; Saved and UnSaved alias SavedToServer and NotSaved.
 */
namespace Dravinor.Models
{
    public enum SaveStatus
    {
        NotSaved = 0,
        Saving,
        SavedToServer,
        Failed,
        Saved = SavedToServer,
        UnSaved = NotSaved
    }
}
