using System;
using System.Linq;

/// <summary>
/// Settings for non-VR play, loaded from local storage.
/// </summary>
public interface INonVrUserSettingsController
{
    /// <summary>
    /// Load local settings from store
    /// </summary>
    void LoadFromStorage(Action onLoadFinished);
}
