/*
 * One-element tuple declared in namespace System. Equals, GetHashCode and IComparable.CompareTo
 * forward to the structural interface versions with default comparers. Those versions look only at
 * Item1. ToString opens the builder with "(" and ITuple.ToString appends the item and ")".
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace System
{
    public class Tuple<T1> : IStructuralEquatable, IStructuralComparable, IComparable, ITuple
    {
        private readonly T1 _mItem1;

        public Tuple(T1 item1)
        {
            _mItem1 = item1;
        }

        public T1 Item1
        {
            get { return _mItem1; }
        }

        int ITuple.Size
        {
            get { return 1; }
        }

        public override bool Equals(object obj)
        {
            // Items are compared by their own Equals through the default comparer, so new
            // Tuple<int>(3) equals another new Tuple<int>(3).
            return ((IStructuralEquatable)this).Equals(obj, EqualityComparer<object>.Default);
        }

        public override int GetHashCode()
        {
            return ((IStructuralEquatable)this).GetHashCode(EqualityComparer<object>.Default);
        }

        int IStructuralComparable.CompareTo(object other, IComparer comparer)
        {
            // A null other sorts before any tuple, so CompareTo(null) returns 1.
            if (other == null)
                return 1;

            var tuple = other as Tuple<T1>;
            // Ordering against a different type throws, whereas structural Equals simply returns
            // false for the same input.
            if (tuple == null)
                throw new ArgumentException("ArgumentException_TupleIncorrectType", "other");

            return comparer.Compare(_mItem1, tuple._mItem1);
        }

        bool IStructuralEquatable.Equals(object other, IEqualityComparer comparer)
        {
            if (other == null)
                return false;

            var tuple = other as Tuple<T1>;
            // The cast fails for any other tuple type, so Tuple<int>(1) compared with
            // Tuple<long>(1) is not equal.
            return tuple != null && comparer.Equals(_mItem1, tuple._mItem1);
        }

        int IStructuralEquatable.GetHashCode(IEqualityComparer comparer)
        {
            return comparer.GetHashCode(_mItem1);
        }

        int IComparable.CompareTo(object obj)
        {
            return ((IStructuralComparable)this).CompareTo(obj, Comparer<object>.Default);
        }

        int ITuple.GetHashCode(IEqualityComparer comparer)
        {
            return ((IStructuralEquatable)this).GetHashCode(comparer);
        }

        /// <summary>
        /// Expects the builder to already hold "(". For example, Tuple&lt;string&gt;("a") gives "("
        /// + "a" + ")" = "(a)".
        /// </summary>
        string ITuple.ToString(StringBuilder sb)
        {
            sb.Append(_mItem1);
            sb.Append(")");
            return sb.ToString();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("(");
            return ((ITuple)this).ToString(builder);
        }
    }
}
