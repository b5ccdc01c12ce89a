using System.Collections;
using System;
using System.Text;

namespace System
{
    /// <summary>
    /// Supports structural equality comparisons of collections.
    /// </summary>
    public interface IStructuralEquatable
    {
        /// <summary>
        ///  Determines whether the current instance and another specified object
        ///  have the same structural equality by using a specified comparison method.
        /// </summary>
        /// <param name="other">The instance of the object to compare with the current 
        /// instance.</param>
        /// <param name="comparer">An instance of an object that implements the 
        /// System.Collections.IEqualityComparer interface. This instance determines
        /// whether the current instance and the other object are structurally equal.</param>
        /// <returns>true if the two objects are structurally equal; otherwise, false.</returns>
        bool Equals(Object other, IEqualityComparer comparer);


        /// <summary>
        /// Returns the hash code for the current instance using a specified algorithm.
        /// </summary>
        /// <param name="comparer">An instance of an object that implements the 
        /// System.Collections.IEqualityComparer interface to use to determine the 
        /// hash code.</param>
        /// <returns>A hash code for the current instance.</returns>
        int GetHashCode(IEqualityComparer comparer);
    }

    /// <summary>
    /// Supports structural comparisons of collections.
    /// </summary>
    public interface IStructuralComparable
    {

        /// <summary>
        /// Determines whether the current instance precedes, occurs in the same 
        /// position in the sort order as, or follows another specified object.
        /// </summary>
        /// <param name="other">The object to compare with the current instance.</param>
        /// <param name="comparer">An object that implements the 
        /// System.Collections.IComparer interface. This object determines whether the 
        /// current instance precedes, occurs in the same position in the sort order as, 
        /// or follows the other object.</param>
        /// <returns>An integer that indicates the relationship of the current instance to 
        /// the other parameter, as shown in the following table. 
        /// Return value Description 
        /// A negative integer The current instance precedes other in the sort order. 
        /// Zero The current instance occurs in the same position in the sort order as other. 
        /// A positive integer The current instance follows other in the sort order.</returns>
        int CompareTo(Object other, IComparer comparer);
    }

    /// <summary>
    /// Internal shape shared by tuple types: their element count, a hash built with a given
    /// comparer, and text written into a supplied builder.
    /// </summary>
    internal interface ITuple
    {
        /// <summary>
        /// Number of elements the tuple holds.
        /// </summary>
        int Size { get; }
        int GetHashCode(IEqualityComparer comparer);
        /// <summary>
        /// Appends to the given builder so nested tuples can share one buffer.
        /// </summary>
        string ToString(StringBuilder sb);
    }
    
}
