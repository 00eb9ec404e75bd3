/*
 * Works out which kind of hand controller is in use and announces it. Init first checks the
 * platform flags in MotherbrainGlobalVars; when one is set it writes a fixed controller type and
 * stops, so device events are never subscribed. Otherwise it subscribes to XR connect and
 * disconnect events and scans devices already present. Each accepted device is matched by name to
 * a controller type, recorded, written to the global flag, used to load settings and hand offsets,
 * and reported through ControllerConnected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Boardgame
{
	public class InputControllersDetection : StartupSingleInstanceBehaviour<InputControllersDetection>
	{
		public delegate void ControllerDelegate(InputControllerType controllerType);
		public event ControllerDelegate ControllerConnected;
		public event ControllerDelegate ControllerDisconnected;

		/// <summary>
		/// Keyed by XR device. Only devices whose name matched a type are stored, so the disconnect
		/// path ignores all others.
		/// </summary>
		public Dictionary<InputDevice, InputControllerType> connectedDevices = new Dictionary<InputDevice, InputControllerType>();

		private InputControllersSettings controllersSettings;
		/// <summary>
		/// Settings of the most recently connected type. Null until a device matches, or when that
		/// type has no settings, and UpdateHandsOffset then does nothing.
		/// </summary>
		private InputControllerSettings current;



		/// <summary>
		/// DetectDeviceType lowercases both name and pattern, so matching ignores case; a type may
		/// list several alternative substrings.
		/// </summary>
		private readonly Dictionary<InputControllerType, string[]> controllersBindings = new Dictionary<InputControllerType, string[]>
		{
			{ InputControllerType.HTCViveWand, new string[] { "Vive. Controller MV"} },
			{ InputControllerType.ValveIndexKnuckle, new string[] { "knuckles"} },
			{ InputControllerType.OculusQuestTouch, new string[] { "quest", "Miramar"} },
			{ InputControllerType.OculusRiftTouch, new string[] { "rift"} },
			{ InputControllerType.WindowsMixedReality, new string[] { "WindowsMR"} },
			{ InputControllerType.HTCViveCosmos, new string[] { "vive_cosmos_controller"} },
			{ InputControllerType.PSVR2, new [] { "PSVR2"} },
			{ InputControllerType.HTCViveFocus3, new [] { "WVR_CR"} },

		};

		// https://developer.oculus.com/documentation/unity/unity-ots-check-controllers/
		private readonly InputDeviceCharacteristics[] allowedControllers = new InputDeviceCharacteristics[]
		{
			InputDeviceCharacteristics.Controller,    // controller
			InputDeviceCharacteristics.TrackedDevice, // any tracked device
			InputDeviceCharacteristics.Left,          // left controller
			InputDeviceCharacteristics.Right,         // right controller
		};

		private readonly InputDeviceCharacteristics[] disallowedControllers = new InputDeviceCharacteristics[]
		{
			InputDeviceCharacteristics.TrackingReference, // tracking reference
		};

		/// <summary>
		/// On the platform paths Init returns before subscribing, and removing a handler that was
		/// never added is harmless for C# events.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			InputDevices.deviceConnected -= OnDeviceConnected;
			InputDevices.deviceDisconnected -= OnDeviceDisconnected;
		}

		/// <summary>
		/// gameContext must be set through SetGameContext before this runs, because the settings
		/// registry is read from it first.
		/// </summary>
		public override void Init()
		{
			controllersSettings = gameContext.prefabRegistry.inputControllersSettings;

			if (MotherbrainGlobalVars.IsRunningOnQuest == true)
			{
				MotherbrainGlobalVars.connectedInputController = InputControllerType.OculusQuestTouch;
				return;
			}
			if (MotherbrainGlobalVars.IsRunningOnViveXR == true)
			{
				MotherbrainGlobalVars.connectedInputController = InputControllerType.HTCViveFocus3;
				return;
			}
			if (MotherbrainGlobalVars.IsRunningOnRift == true)
			{
				MotherbrainGlobalVars.connectedInputController = InputControllerType.OculusRiftTouch;
				return;
			}
			if (MotherbrainGlobalVars.IsRunningOnPresto == true)
			{
				MotherbrainGlobalVars.connectedInputController = InputControllerType.PSVR2;
				return;
			}

			// The scan below catches devices that were connected before these subscriptions
			// existed.
			InputDevices.deviceConnected += OnDeviceConnected;
			InputDevices.deviceDisconnected += OnDeviceDisconnected;

			CheckCurrentInputState();
		}

		private void CheckCurrentInputState()
		{
			Log("Check Current Input State");

			List<InputDevice> devices = new List<InputDevice>();
			InputDevices.GetDevices(devices);

			foreach (var device in devices)
			{
				Log(string.Format("Device found with name '{0}' and roles: '{1}'", device.name, device.characteristics.ToString()));
				if (IsAllowedDevice(device.characteristics))
				{
					OnDeviceConnected(device);
				}
			}
		}
		/// <summary>
		/// Each entry is a flag set that characteristics must fully contain. Example:
		/// Controller|TrackedDevice|Left passes on the Controller entry;
		/// TrackedDevice|TrackingReference is refused by the disallowed check before TrackedDevice
		/// is tried. Since TrackedDevice alone is allowed, any tracked device without the reference
		/// flag passes.
		/// </summary>
		private bool IsAllowedDevice(InputDeviceCharacteristics characteristics)
		{
			for (int i = 0; i < disallowedControllers.Length; i++)
			{
				if ((characteristics & disallowedControllers[i]) == disallowedControllers[i])
				{
					return false;
				}
			}
			for (int i = 0; i < allowedControllers.Length; i++)
			{
				if ((characteristics & allowedControllers[i]) == allowedControllers[i])
				{
					return true;
				}
			}
			return false;
		}
		private void OnDeviceDisconnected(InputDevice disconnectedDevice)
		{
			if (IsAllowedDevice(disconnectedDevice.characteristics) == true)
			{
				Log("Device Disconnected: " + disconnectedDevice.name);
				if (connectedDevices.ContainsKey(disconnectedDevice) == true)
				{
					Log("Controller disconnected: " + connectedDevices[disconnectedDevice]);
					ControllerDisconnected?.Invoke(connectedDevices[disconnectedDevice]);
					connectedDevices.Remove(disconnectedDevice);
				}

			}
		}

		private void OnDeviceConnected(InputDevice connectedDevice)
		{
			// Connect events arrive unfiltered, so the allowed check is repeated here together
			// with isValid.
			if (connectedDevice.isValid == true && IsAllowedDevice(connectedDevice.characteristics))
			{
				Log("Device detected: " + connectedDevice.name + " - characteristics: " + connectedDevice.characteristics.ToString());

				InputControllerType controllerType = DetectDeviceType(connectedDevice.name);
				if (controllerType != InputControllerType.None)
				{
					// A device reported again gets its entry overwritten instead of making Add
					// throw on a duplicate key.
					if (connectedDevices.ContainsKey(connectedDevice) == true)
					{
						connectedDevices[connectedDevice] = controllerType;
					}
					else
					{
						connectedDevices.Add(connectedDevice, controllerType);
					}

					current = GetSettings(controllerType);
					// The latest connected device decides the global type, even while others are
					// still recorded.
					MotherbrainGlobalVars.connectedInputController = controllerType;
					UpdateHandsOffset();
					Log("Controller connected: " + controllerType);
					ControllerConnected?.Invoke(controllerType);
				}
			}
		}

		/// <summary>
		/// Returns the type of the first pattern found in the lowercased name; on SteamVR the name
		/// must also contain "openvr controller". Example: "OpenVR Controller(knuckles Left)"
		/// contains "knuckles", giving that type; a name with no pattern gives None and the device
		/// is ignored.
		/// </summary>
		private InputControllerType DetectDeviceType(string deviceName)
		{
			deviceName = deviceName.ToLower();
			foreach (KeyValuePair<InputControllerType, string[]> controller in controllersBindings)
			{
				for (int i = 0; i < controller.Value.Length; i++)
				{
					if (deviceName.Contains(controller.Value[i].ToLower()) && CheckPlatformSpecificDeviceNamePart(deviceName))
					{
						return controller.Key;
					}
				}
			}
			return InputControllerType.None;
		}
		private bool CheckPlatformSpecificDeviceNamePart(string deviceName)
		{
			if (MotherbrainGlobalVars.IsRunningOnSteamVR == true)
			{
				return deviceName.Contains("OpenVR Controller".ToLower());
			}
			
			return true;
		}

		/// <summary>
		/// Linear search returning the first entry with the matching type, or logging an error and
		/// returning null, which callers must allow for.
		/// </summary>
		public InputControllerSettings GetSettings(InputControllerType controllerType)
		{
			for (int j = 0; j < controllersSettings.settings.Length; j++)
			{
				if (controllersSettings.settings[j].controllerType == controllerType)
				{
					return controllersSettings.settings[j];
				}
			}
			LogError("Missing settings for " + controllerType);
			return null;
		}

		public InputControllerSettings GetCurrentControllerSettings()
		{
			return GetSettings(MotherbrainGlobalVars.connectedInputController);
		}

		/// <summary>
		/// Passes the current settings' rotation and position offsets on; does nothing while no
		/// settings are current.
		/// </summary>
		public void UpdateHandsOffset() 
		{
			if (current != null)
			{
				Prototyping.RG.GetHandTracking().UpdateHandRotationOffset(current.rotationOffset, current.positionOffset);
			}
		}

		private void Log(string msg)
		{
			Prototyping.RG.Log("[InputControllersDetection] - " + msg);
		}

		private void LogError(string msg)
		{
			Prototyping.RG.LogError("[InputControllersDetection] - " + msg);
		}

	}
}
