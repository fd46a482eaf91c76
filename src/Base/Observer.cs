using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace Dravinor.Base
{
    /// <summary>
    /// An Observer object subscribes to Observable objects. Observers can then access the Observable's attributes and
    /// optionally detect if/when the Observable objects have updated.
    /// </summary>
    /// /// <example>
    /// This example Observer class prints to the console any time the CrossHair Observable/GameObject updates.
    /// <code>
    /// public class CrossHairObserver : Observer
    /// {
    ///     private void Start()
    ///     {
    ///         SubscribeTo(FindObjectOfType<CrossHair>());
    ///     }
    ///     protected override void UpdateOnChange()
    ///     {
    ///         CrossHair crossHair = GetSubscribed<CrossHair>();
    ///         Debug.Log($"CrossHair centroid is now {crossHair.Centroid}");
    ///     }
    /// }
    /// </code>
    /// </example>
    public abstract class Observer : MonoBehaviour
    {
        /// <summary>
        /// Subscriptions are keyed by the observable's runtime type, never by a base type, so two
        /// observables of different subclasses always land in separate sets.
        /// </summary>
        protected Dictionary<Type, HashSet<Observable>> SubscribedObservables { get; private set; } = new Dictionary<Type, HashSet<Observable>>();
        /// <summary>
        /// Kept in step with SubscribedObservables: a key is added to both dictionaries together
        /// and never removed from either.
        /// </summary>
        protected Dictionary<Type, bool> IsUniqueSubscription { get; private set; } = new Dictionary<Type, bool>();
        /// <summary>
        /// Tick count of the last UpdateOnChange call; any negative value means "never run" and
        /// forces the next Update to call UpdateOnChange.
        /// </summary>
        public long LastUpdatedTime { get; protected set; } = -1;

        /// <summary>
        /// This method is called when an observer detects that an observable it subscribes to has
        /// changed value. The Observer can implement its own UpdateOnChange method.
        /// </summary>
        protected abstract void UpdateOnChange();
        
        /// <summary>
        /// Observer subscribes to an observable and populates it in the subscription list. By default,
        /// the provided observable must be of unique object type, it will override any previously
        /// tracked observable that is the same type.
        /// </summary>
        /// <param name="observable">Observer will subscribe to changes this observable. Can be a subclass of
        /// the object type expected by the Observer.</param>
        /// <param name="uniquePerType">If true, the newly provided observer will override any previous
        /// observer of the same type. If false, adding a new subscription will act as an append.</param>
        /// <returns>If the subscription is unique, otherwise will check for existence and return the result.</returns>
        protected virtual bool SubscribeTo(Observable observable, bool uniquePerType = true)
        {
            if(observable == null)
            {
                return false;
            }

            // GetType gives the concrete class, so an observable is stored under its own type even
            // when the caller treats it as a base type.
            Type observableType = observable.GetType();
            if (!SubscribedObservables.ContainsKey(observableType))
            {
                // First subscription for this type creates both entries; a later call only
                // overwrites the uniqueness flag below.
                IsUniqueSubscription.Add(observableType, uniquePerType);
                SubscribedObservables.Add(observableType, new HashSet<Observable>());
            }

            // Update is new observer is not of same uniqueness type
            IsUniqueSubscription[observableType] = uniquePerType;

            // If is unique, then re-initialize the collection to just hold this observable
            if (IsUniqueSubscription[observableType])
            {
                // Unique mode keeps at most one entry: the set is cleared unless it already holds
                // exactly this observable, so re-subscribing the same object leaves it and the
                // timestamp untouched.
                if (SubscribedObservables[observableType].Count > 1 ||
                    !SubscribedObservables[observableType].Contains(observable))
                {
                    SubscribedObservables[observableType].Clear();
                    // Resetting to -1 makes the next Update call UpdateOnChange even if nothing
                    // else changes.
                    LastUpdatedTime = -1;
                }
            }

            
            // Duplicate subscriptions return false and do not reset the timestamp; the set's
            // Contains check enforces that.
            if (observable != null && !SubscribedObservables[observableType].Contains(observable))
            {
                SubscribedObservables[observableType].Add(observable);
                LastUpdatedTime = -1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove all subscribed observables for all object types;
        /// </summary>
        /// <returns>True if any observables were unsubscribed from; False otherwise.</returns>
        protected virtual bool UnsubscribeAll()
        {
            bool removedSubscriptions = false;
            // Sets are emptied rather than removed, so type keys and their uniqueness flags
            // survive an UnsubscribeAll.
            foreach (HashSet<Observable> observableSet in SubscribedObservables.Values)
            {
                if(observableSet.Count > 0)
                {
                    observableSet.Clear();
                    removedSubscriptions = true;
                }
            }

            if (removedSubscriptions)
            {
                LastUpdatedTime = -1;
            }
            return removedSubscriptions;
        }


        /// <summary>
        /// Remove all subscribed observables for a certain object type.
        /// </summary>
        /// <returns>True if any observables were unsubscribed from; False otherwise.</returns>
        protected virtual bool UnsubscribeAll<ObservableType>()
        {
            // Matches only the exact type key; observables stored under subclasses of
            // ObservableType are left subscribed.
            Type observableType = typeof(ObservableType);
            if (SubscribedObservables.ContainsKey(observableType) && SubscribedObservables[observableType].Count > 0)
            {
                SubscribedObservables[observableType].Clear();
                LastUpdatedTime = -1;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Remove a subscribed observable.
        /// </summary>
        /// <param name="observable">The observable to be removed from subscriptions.</param>
        /// <returns>True if the observable exists in subscription list; false otherwise.</returns>
        protected virtual bool UnsubscribeTo(Observable observable)
        {
            if (observable == null)
            {
                return false;
            }

            // Lookup uses the runtime type, matching how SubscribeTo stored the observable.
            Type observableType = observable.GetType();

            if ( SubscribedObservables.ContainsKey(observableType) && 
                SubscribedObservables[observableType].Contains(observable) )
            {
                SubscribedObservables[observableType].Remove(observable);
                LastUpdatedTime = -1;
                return true;
            }
            return false;

        }

        /// <summary>
        /// Get an observable typed according to the observable type as specified in the template.
        /// Observable type must be the same type as subscribed with, no subclasses allowed.
        /// If exactly 1 observable is subscribed then this object can be returned; default type (NULL)
        /// otherwise.
        /// </summary>
        /// /// <example>
        /// Note that the type specified in templating must be the exact same type as subscribed.
        /// In this example, monoBehaviourObserver subscribes as a MonoBehaviour while ShapeObserver
        /// subscribes as a Shape (which is a subtype of MonoBehaviour). 
        /// monoBeahviourObserver would not retrieve subscribed objects with subclass elements.
        /// <code>
        /// public class MonoBehaviourObserver : Observer
        /// {
        ///     private void Start()
        ///     {
        ///         SubscribeTo(FindObjectOfType<CrossHair>());
        ///     }
        ///     protected override void UpdateOnChange()
        ///     {
        ///         CrossHair crossHair = GetSubscribed<Shape>(); // Returns [Null] since can't subscribe to Shape.
        ///         CrossHair crossHair = GetSubscribed<MonoBehaviour>(); // Only way to get CrossHair.
        ///         Debug.Log($"CrossHair centroid is now {crossHair.Centroid}");
        ///     }
        /// }
        /// public class ShapeObserver : Observer
        /// {
        ///     private void Start()
        ///     {
        ///         SubscribeTo(FindObjectOfType<CrossHair>());
        ///     }
        ///     protected override void UpdateOnChange()
        ///     {
        ///         CrossHair crossHair = GetSubscribed<CrossHair>(); // Only way to get CrossHair. 
        ///         Shape shape = GetSubscribed<Shape>(); // Returns [Null] since no subshape of Shape is subscribed.
        ///         Debug.Log($"CrossHair centroid is now {crossHair.Centroid}");
        ///     }
        /// }
        /// </code>
        /// </example>
        /// <typeparam name="ObservableType">Type of Observable as subscribed</typeparam>
        /// <returns>Observable if only one subscription for the specific type exists; Null otherwise.</returns>
        protected ObservableType GetSubscribed<ObservableType>() where ObservableType : Observable
        {
            Type observableType = typeof(ObservableType);

            // Returns the observable only when exactly one is stored under this exact type; zero
            // or several both give null.
            if (SubscribedObservables.ContainsKey(observableType) && 
                SubscribedObservables[observableType].Count == 1)
            {
                return (ObservableType)SubscribedObservables[observableType].Single();
            }
            return default;
        }

        /// <summary>
        /// Retrieve list of known observables. Use cautiously to not throw casting errors.
        /// </summary>
        /// <returns>If observers were specific to only one type, cast with .Cast() extension method.</returns>
        protected List<Observable> ListSubscribed()
        {
            List<Observable> subscribedObservables = new List<Observable>();
            // Order follows dictionary and hash set enumeration, so callers should not rely on it.
            foreach ((Type type, HashSet<Observable> observables) in SubscribedObservables)
            {
                foreach (Observable observable in observables)
                {
                    subscribedObservables.Add(observable);
                }
            }
            return subscribedObservables;
        }

        /// <summary>
        /// Retrieve list of known observables for a specific type. Not necessarily homogeneous type democratic if
        /// multiple subclass types of the same generic observable is subscribed with.
        /// </summary>
        /// <typeparam name="ObservableType">Element types returned in list.</typeparam>
        /// <returns></returns>
        protected List<ObservableType> ListSubscribed<ObservableType>() where ObservableType : Observable
        {
            List<ObservableType> subscribedObservables = new List<ObservableType>();
            foreach ((Type type, HashSet<Observable> observables) in SubscribedObservables)
            {
                // Unlike GetSubscribed, this includes every set whose key type derives from
                // ObservableType, gathering subclasses together.
                if (type.IsSubclassOf(typeof(ObservableType)) || type == typeof(ObservableType) ) 
                {
                    foreach (Observable observable in observables)
                    {
                        subscribedObservables.Add(observable as ObservableType);
                    }
                }
            }
            return subscribedObservables;
        }

        /// <summary>
        /// Return true if at any observed object has been updated since the last time a change was logged 
        /// in the observer.
        /// 
        /// To avoid timing issues, it is possible to encounter LastUpdatedTime (on the Observer) being equal to
        /// LastUpdatedTime (on the Observable). In this case, we do not assume that an update has happened.
        /// </summary>
        /// <returns></returns>
        protected bool AnyObservableHasUpdate()
        {
            // A negative time means a forced refresh, regardless of whether any observable is
            // subscribed.
            if (LastUpdatedTime < 0)
            {
                return true;
            }

            bool anyObservableUpdated = false;
            // Check if any subscribed observables have been updated since we last checked
            foreach (HashSet<Observable> observables in SubscribedObservables.Values)
            {
                foreach (Observable observable in observables)
                {
                    if (observable.HasUpdateSince(LastUpdatedTime))
                    {
                        anyObservableUpdated = true;
                        // The break leaves only the inner loop; the outer loop still visits the
                        // remaining sets, which adds work but does not change the result.
                        break;
                    }
                }
            }

            return anyObservableUpdated;
        }





        /// <summary>
        /// Re-enabling forces one UpdateOnChange, since changes made while disabled were not
        /// tracked.
        /// </summary>
        protected virtual void OnEnable()
        {
            LastUpdatedTime = -1;
        }


        /// <summary>
        /// Polls every frame; with no subscriptions UpdateOnChange still runs once after each
        /// timestamp reset.
        /// </summary>
        private void Update()
        {
            // Call UpdateOnChange when any observable has been updated or on OnEnable/initialization
            if (AnyObservableHasUpdate())
            {
                // Log the current time prior to the update for a more conservative timing check
                long currentTime = DateTime.Now.Ticks;
                UpdateOnChange();
                // Storing the time taken before UpdateOnChange means a change made during the
                // callback is still newer and triggers the next frame.
                LastUpdatedTime = currentTime;
            }
        }
    }
}
