/*
 * Declares a progression service that adds or reads experience and currency, reporting through
 * optional callbacks that default to null.
 */
using System;

namespace Boardgame.PVP.Progression {
    public interface IProgressionService {
        void TryAddExperience(Experience amount, Action<Experience> onSuccess = null, Action onFailure = null);
        void TryAddCurrency(Currency amount, Action<Currency> onSuccess = null, Action onFailure = null);
        void TryGetExperience(Action<Experience> onSuccess = null, Action onFailure = null);
        void TryGetCurrency(Action<Currency> onSuccess = null, Action onFailure = null);
    }
}
