/*
 * Holds separate per-type unlock and lock callbacks, registered and removed through chainable
 * generic methods, and dispatches Unlock or Lock to the callback for the unlockable's exact
 * runtime type. Both tables share the same private helpers, which wrap each typed Action<U> in an
 * Action<Unlockable> that casts before calling. Registering a type again replaces its earlier
 * callback, and an unlockable whose type has no callback is ignored without error.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Boardgame.Unlockables
{
    public class UnlockHandler
    {
        private readonly Dictionary<Type, Action<Unlockable>> unlockActions =
            new Dictionary<Type, Action<Unlockable>>();

        private readonly Dictionary<Type, Action<Unlockable>> lockActions = new Dictionary<Type, Action<Unlockable>>();

        public UnlockHandler SetUnlockHandlerFor<U>([NotNull] Action<U> unlockAction) where U : Unlockable
        {
            SetActionInDictionaryFor(unlockActions, unlockAction);
            return this;
        }

        public UnlockHandler RemoveUnlockHandlerFor<U>() where U : Unlockable
        {
            RemoveActionFromDictionaryFor<U>(unlockActions);
            return this;
        }

        public UnlockHandler SetLockHandlerFor<U>([NotNull] Action<U> lockAction) where U : Unlockable
        {
            SetActionInDictionaryFor(lockActions, lockAction);
            return this;
        }

        public UnlockHandler RemoveLockHandlerFor<U>() where U : Unlockable
        {
            RemoveActionFromDictionaryFor<U>(lockActions);
            return this;
        }

        public UnlockHandler Unlock([NotNull] Unlockable unlockable)
        {
            GetAndCallActionFromDictionaryIfItExists(unlockActions, unlockable);
            return this;
        }

        public UnlockHandler Lock([NotNull] Unlockable unlockable)
        {
            GetAndCallActionFromDictionaryIfItExists(lockActions, unlockable);
            return this;
        }

        private static void SetActionInDictionaryFor<U>(Dictionary<Type, Action<Unlockable>> dict, Action<U> action)
            where U : Unlockable
        {
            // The cast cannot fail here, because dispatch only picks this wrapper when the runtime
            // type equals typeof(U).
            dict[typeof(U)] = u => action((U)u);
        }

        private static void RemoveActionFromDictionaryFor<U>(Dictionary<Type, Action<Unlockable>> dict)
            where U : Unlockable
        {
            dict.Remove(typeof(U));
        }

        private static void GetAndCallActionFromDictionaryIfItExists(Dictionary<Type, Action<Unlockable>> dict,
            Unlockable unlockable)
        {
            // Matching is by exact runtime type, so subclasses of a registered type are not
            // handled.
            if (dict.TryGetValue(unlockable.GetType(), out var action))
            {
                action(unlockable);
            }
        }
    }
}
