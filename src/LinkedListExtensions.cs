using System;
using System.Collections.Generic;

namespace Dravinor
{

    /// <summary>
    /// Provides extension methods for the .NET <see cref="T:System.Collections.Generic.LinkedList`1"/> and <see cref="T:System.Collections.Generic.LinkedListNode`1"/>.
    /// </summary>
    public static class LinkedListExtensions
    {

        /// <summary>
        /// Iterates through the <see cref="LinkedList{T}"/> from first to last and detects
        /// and returns the first encountered node that satisfies the <see cref="Predicate{T}"/>.
        /// Returns <see langword="null"/> if not found.
        /// </summary>
        /// <typeparam name="T">Type of the underlying value assigned to the node.</typeparam>
        /// <param name="linkedList">The <see cref="LinkedList{T}"/> to search from.</param>
        /// <param name="predicate">Predicate to check whether the node has been found.</param>
        /// <returns>
        /// The first encountered node that satisfies the <see cref="Predicate{T}"/>.
        /// Returns <see langword="null"/> if not found.
        /// </returns>
        public static LinkedListNode<T> FirstNode<T>(this LinkedList<T> linkedList, Predicate<T> predicate)
        {
            // An empty list has no First, so the loop is skipped and null is returned without
            // calling the predicate.
            LinkedListNode<T> firstNode = linkedList.First;
            // The predicate runs on each value from the front and stops at the first match, so
            // later values are never checked.
            while (firstNode != null && !predicate(firstNode.Value)) {
                firstNode = firstNode.Next;
            }
            return firstNode;
        }

        /// <summary>
        /// Iterates through the <see cref="LinkedList{T}"/> from first to last and detects
        /// and returns the first encountered node that satisfies the <see cref="Predicate{T}"/>,
        /// then removes it from the linked list before returning it.
        /// Returns the <paramref name="defaultValue"/> if not found.
        /// </summary>
        /// <typeparam name="T">Type of the underlying value assigned to the node.</typeparam>
        /// <param name="linkedList">The <see cref="LinkedList{T}"/> to search from.</param>
        /// <param name="predicate">Predicate to check whether the node has been found.</param>
        /// <param name="defaultValue">The value to return if the desired node was not found.</param>
        /// <returns>
        /// The removed first encountered node that satisfies the <see cref="Predicate{T}"/>.
        /// Returns the <paramref name="defaultValue"/> if not found.
        /// </returns>
        public static T Pop<T>(this LinkedList<T> linkedList, Predicate<T> predicate, T defaultValue = default)
        {
            // Only the first matching node is removed. Other nodes with matching values stay in
            // the list.
            LinkedListNode<T> firstNode = linkedList.FirstNode(predicate);
            if (firstNode != null) {
                linkedList.Remove(firstNode);
                // The node keeps its Value after removal, so reading it here is still valid.
                return firstNode.Value;
            }
            // If T's default is stored in the list, a popped value can look the same as this
            // not-found result.
            return defaultValue;
        }

    }

}
