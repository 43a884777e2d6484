/*
 * Compares byte arrays by content so they can key hash collections, passing equality to
 * SequenceEqualV2.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace UcModelLoader
{
    public class ArrayComparator : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] a, byte[] b)
        {
            return CollectionExtensions.SequenceEqualV2(a, b);
        }

        public int GetHashCode(byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            // The hash ignores order: {1,2} and {2,1} both hash to 3, so Equals must tell them
            // apart.
            return key.Sum(b => (int)b);
        }
    }
}
