using Dravinor.Base;
using UnityEngine;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// Base class for all ViewModels.
    /// </summary>
    /// <remarks>
    /// Inherit from the Observable class to register for property changes.
    /// </remarks>
    public abstract class ViewModel : Observable, IHasId
    {
        /// <summary>
        /// The unique asset ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Used to update the view object with the new ID upon users' actions that result in ID's being changed.
        /// </summary>
        /// <param name="newId">New asset ID.</param>
        /// <remarks>
        /// Since the change of ID means the corresponding view model is remotely changed, 
        /// this "dirty hack" is introduced to pass in the new ID to push the asset view object to be updated 
        /// and forbid the users to click it when it has just changed its ID.
        ///
        /// This method would register for changes.
        /// </remarks>
        public void UpdateId(string newId)
        {
            // An unchanged ID returns early, so repeat calls raise no change event.
            if (newId == Id)
            {
                return;
            }
            Id = newId;
            // Observers are notified only after the new ID is in place, so a refreshed view reads
            // the new value.
            RegisterChange();
        }
    }
}
