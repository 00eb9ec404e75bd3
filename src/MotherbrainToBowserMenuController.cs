/*
 * Holds the scene references for the room lobby menu: its buttons, status panels, a keypad array,
 * room display slots and service objects. It satisfies IBowserIntegrationSettings with explicitly
 * implemented auto-properties and empty callback methods, so the shown code acts only as a
 * container for these references.
 */
using Boardgame.Ui.LobbyMenu;
using Bowser;
using Boardgame.Rendering;
using UnityEngine;
using Fidelity;
using Prototyping;
using UnityEngine.SceneManagement;
using TMPro;
using Fidelity.Localization;
using UnityEngine.Playables;

public class MotherbrainToBowserMenuController : MonoBehaviour, IBowserIntegrationSettings
{
	public BowserIntegration bowserIntegration;

	public ClickableButton exitBowser;
	public ClickableButton createPublicRoom;
	public ClickableButton createPrivateRoom;
	public ClickableButton showCodeEntry;
	public ClickableButton cancelCodeEntry;
	public ClickableButton enterPrivateRoom;
	public ClickableButton eraseCode;
	public ClickableButton reconnectButton;
	public ClickableButton requestFailedBackButton;
	public ClickableButton setFakeCredentialsButton;
	public ClickableButton createJoinWithGroupIdButton;
	public ErrorPopup errorPopup;

	[SerializeField] private Animator animator;
	public GameObject connectingParent;
	public GameObject bowserConnectedParent;
	public GameObject bowserDisconnectedParent;
	public GameObject bowserRequestFailedParent;
	public GameObject loadingText;
	public TextMeshPro requestFailedText;
	public TMP_Text roomCodeDisplay;
	/// <summary>
	/// Allocated with ten and three slots by default. Serialized scene or prefab values replace
	/// these sizes.
	/// </summary>
	public ClickableButton[] numbers = new ClickableButton[10];
	public PhonebookRoomData[] roomDisplayers = new PhonebookRoomData[3];
	public LobbyMenuController lobbyMenuController;

	public ILobbyMenuView view;
	public BowserAPI bowserRoomService;
	public CameraFadeController fadeController;

	#region IBowserIntegrationSettings implementation
	/// <summary>
	/// Explicit implementation makes these reachable only through the interface. The get-only ones
	/// have no setter, so they stay at 0.
	/// </summary>
	float IBowserIntegrationSettings.VoiceChatVolume { get; set; }
	float IBowserIntegrationSettings.SFXVolume { get; set; }
	float IBowserIntegrationSettings.MusicVolume { get; set; }
	float IBowserIntegrationSettings.MaxChatVolume { get; }
	float IBowserIntegrationSettings.MaxMusicDBValue { get; }
	float IBowserIntegrationSettings.MaxSoundDBValue { get; }
	#endregion

	/// <summary>
	/// The interface callbacks have empty bodies here, so calling them has no effect.
	/// </summary>
	public void OnAsyncSceneLoadComplete(AsyncOperation operation)
	{

	}
	public void OnFinishDestroyHostGameReferences()
	{

	}

	public void SaveUserSettings()
	{

	}
}
