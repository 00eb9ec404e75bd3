/*
 * Maps each concrete Key type to a boolean test, set or removed through chainable calls, and
 * answers whether a given key passes the test for its type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Boardgame.Unlockables
{
    public class KeyChecker
    {
        private readonly Dictionary<Type, Func<Key, bool>> keyCheckers = new Dictionary<Type, Func<Key, bool>>();

        public KeyChecker SetCheckerFor<K>([NotNull] Func<K, bool> checkKey) where K : Key
        {
            keyCheckers[typeof(K)] = key => checkKey((K)key);
            return this;
        }

        public KeyChecker RemoveCheckerFor<K>() where K : Key
        {
            keyCheckers.Remove(typeof(K));
            return this;
        }

        public bool Check([NotNull] Key key)
        {
            // Lookup uses the exact runtime type, so unregistered types, including subclasses of
            // registered ones, return false.
            return keyCheckers.TryGetValue(key.GetType(), out var checkKey) && checkKey(key);
        }
    }
}
