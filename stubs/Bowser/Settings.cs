// Stand-in for the studio lounge framework (Bowser.Settings): settings that keep values and call their listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bowser.Settings
{
    public interface ISettingsDataStore<T>
    {
        void Save(T value);
        T Load(T defaultValue);
    }

    public class FloatPlayerPrefsHandler : ISettingsDataStore<float>
    {
        private readonly string key;
        public FloatPlayerPrefsHandler(string key) { this.key = key; }
        public void Save(float value) { PlayerPrefs.SetFloat(key, value); PlayerPrefs.Save(); }
        public float Load(float defaultValue) => PlayerPrefs.GetFloat(key, defaultValue);
    }

    public class EnumPlayerPrefsHandler<T> : ISettingsDataStore<T> where T : struct, Enum
    {
        private readonly string key;
        public EnumPlayerPrefsHandler(string key) { this.key = key; }
        public void Save(T value) { PlayerPrefs.SetInt(key, Convert.ToInt32(value)); PlayerPrefs.Save(); }
        public T Load(T defaultValue) => (T)Enum.ToObject(typeof(T), PlayerPrefs.GetInt(key, Convert.ToInt32(defaultValue)));
    }

    public abstract class SettingBase { }

    public class Setting<T> : SettingBase
    {
        private readonly ISettingsDataStore<T> store;
        private readonly bool saveOnChange;
        public T value { get; private set; }
        public event Action<T> onChanged;

        public Setting(ISettingsDataStore<T> store, T defaultValue, bool saveOnChange = true)
        {
            this.store = store;
            this.saveOnChange = saveOnChange;
            value = store != null ? store.Load(defaultValue) : defaultValue;
        }

        public void SetValue(T newValue)
        {
            value = newValue;
            store?.Save(newValue);
            onChanged?.Invoke(newValue);
        }

        public Setting<T> AddCallbackAndCallNow(Action<T> callback) { onChanged += callback; callback?.Invoke(value); return this; }
    }

    public class SettingsManager
    {
        private readonly Dictionary<string, SettingBase> settings = new Dictionary<string, SettingBase>();

        public Setting<T> RegisterSetting<T>(string key, Setting<T> setting) { settings[key] = setting; return setting; }

        public Setting<T> AddEnumSetting<T>(string key, T defaultValue) where T : struct, Enum
        {
            if (settings.TryGetValue(key, out var existing)) return (Setting<T>)existing;
            return RegisterSetting(key, new Setting<T>(new EnumPlayerPrefsHandler<T>(key), defaultValue));
        }

        public Setting<T> GetSetting<T>(string key)
        {
            if (settings.TryGetValue(key, out var setting) && setting is Setting<T> typed) return typed;
            throw new KeyNotFoundException($"No setting of type {typeof(T).Name} registered as '{key}'");
        }

    }

    public class SettingValues<T> where T : Enum
    {
        public readonly Setting<T> setting;
        private readonly Dictionary<T, string> localizedStringIds;
        private readonly T[] values;
        public bool setRawText;

        public SettingValues(Setting<T> setting, Dictionary<T, string> localizedStringIds, bool setRawText = false)
        {
            this.setting = setting;
            this.localizedStringIds = localizedStringIds;
            this.setRawText = setRawText;
            values = localizedStringIds.Keys.ToArray();
        }

        public string GetLocalizedStringId(T value) => localizedStringIds.TryGetValue(value, out var id) ? id : value.ToString();
        public void ReplaceStringId(T value, string id) => localizedStringIds[value] = id;
        public void Next() => Step(1);
        public void Previous() => Step(-1);

        private void Step(int direction)
        {
            if (values.Length == 0) return;
            int index = Array.IndexOf(values, setting.value);
            index = index < 0 ? 0 : ((index + direction) % values.Length + values.Length) % values.Length;
            setting.SetValue(values[index]);
        }
    }

    public enum SitStandingMode { Standing, Sitting }

    public class SmoothMovementData : MonoBehaviour
    {
        public enum SpeedSetting { Slow, Medium, Fast }
        public enum TurnSpeedSetting { Slow, Medium, Fast }
        public enum TurnType { TurnSnap, TurnSmooth, SnapTurn = TurnSnap, SmoothTurn = TurnSmooth }
        public enum MoveType { FollowCamera, FollowController, HeadsetDirection = FollowCamera, ControllerDirection = FollowController }
        public enum FixedInputControllerMode { TurnMove, MoveTurn, Right = TurnMove, Left = MoveTurn }
        public float[] movementSpeeds = { 1f, 2f, 3f };
        public float[] smoothTurnSpeeds = { 60f, 90f, 120f };
        public float[] snapTurnAngles = { 30f, 45f, 60f };
        public static float GetTurnAngle(TurnSpeedSetting turnSpeed) => turnSpeed switch { TurnSpeedSetting.Slow => 30f, TurnSpeedSetting.Medium => 45f, _ => 60f };
        public SpeedSetting speed = SpeedSetting.Medium;
        public TurnSpeedSetting turnSpeed = TurnSpeedSetting.Medium;
        public TurnType turnType = TurnType.TurnSnap;
        public MoveType moveType = MoveType.FollowCamera;
        public FixedInputControllerMode controllerMode = FixedInputControllerMode.TurnMove;
    }

    public class SmoothMovementDataController
    {
        private readonly SmoothMovementData data;
        public SmoothMovementDataController(SmoothMovementData data) { this.data = data; }
        public void SetMovementSpeed(SmoothMovementData.SpeedSetting value) => data.speed = value;
        public void SetSmoothMovementType(SmoothMovementData.MoveType value) => data.moveType = value;
        public void SetControllerMode(SmoothMovementData.FixedInputControllerMode value) => data.controllerMode = value;
        public void SetSnapTurnEnabled(SmoothMovementData.TurnType value) => data.turnType = value;
        public void SetTurnSpeed(SmoothMovementData.TurnSpeedSetting value) => data.turnSpeed = value;
    }
}
