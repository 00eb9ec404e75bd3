/*
 * Holds one scene's shared references to the desktop game systems, settings, prefab registry, HUD
 * and parent object, so other code can reach them all through a single object. Fields are assigned
 * from outside, and Input is set through SetupInput.
 */
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.CharacterControl;
using Boardgame.NonVR.Cursor;
using Boardgame.NonVR.Effects.Dissolve;
using Boardgame.NonVR.DiceHandling;
using Boardgame.NonVR.PrefabRegistries;
using Boardgame.NonVR.Ui;
using UnityEngine;

namespace Boardgame.NonVR
{
	/// <summary>
	/// Instance of context per game scene. Holds shared references of non vr game systems.
	/// </summary>
	public class NonVrGameContext
	{
		public DesktopCameraBehaviorSystem cameraBehaviour;
		public CharacterControlSystem characterControlSystem;
		public CursorControlSystem cursorControlSystem;
		public NonVrSettings settings;
		public NonVrPrefabRegistry prefabRegistry;
		public GlobalCanvasSystem globalCanvas;
		public PerformanceControlsSystem performanceControls;
		public NonVrHudView nonVrGameHud;
		public SceneDissolveControlSystem sceneDissolveControl;
		public DiceBehaviourSystem diceBehaviour;
		public NonVrKickPlayerController kickPlayerController;
		public GraphicsSettingsController graphicsSettings;
		public NonVrUserSettingsController userSettings;
		public NonVrInput Input { get; private set; }
		public GameObject parent;

		/// <summary>
		/// Input has a private setter, so this method is the only place it can be assigned.
		/// </summary>
		public void SetupInput(GameContext gameContext, NonVrInput nonVrInput)
		{
			Input = nonVrInput;
		}
	}
}
