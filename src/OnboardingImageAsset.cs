/*
 * Asset that maps ImageId values to sprites for a set of input controller types. Controller
 * gesture images use ids from 1 and game concept images use ids from 100.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/OnboardingImageAsset")]
public class OnboardingImageAsset : ScriptableObject
{
    /// <summary>
    /// The numbers are explicit, so existing assets keep their mapping when entries are reordered,
    /// and changing a number remaps them.
    /// </summary>
    public enum ImageId
    {
        None = 0,
        ControllerTriggerButton = 1,
        ControllerGripButton = 2,
        ControllerMoveOneHand = 3,
        ControllerPressBothGripButtons = 4,
        ControllerScaleMotion = 5,
        ControllersRotateMotion = 6,
        ControllerReleaseButtons = 7,
        ControllerRotateWrist = 8,
        ControllerThrowDice = 9,
        GameOpenDoor = 100,
        ControllerTurnTimer = 102,
        GameHPBar = 103,
        GameAttackRat = 104,
        GameDiceOutcomes = 106,
        GameStatusPoison = 107,
        GamePOI = 108,
        GameChest = 109,
        GameChestInteract = 110,
        GameCardApCost = 111,
        GameCardReplenish = 112,
        GameStatusStunned = 113,
        ControllerCardMeter = 114,
        GameCardHand = 115,
        GameDowned = 116,
        GameRevive = 117,
        GameInteractLevelExit = 118,
        GameEnemyKeyHolder = 119,
        GameLevelExitEnemiesNearby = 120
    }

    [Serializable]
    public struct ImageMapping
    {
        public ImageId id;
        public Sprite image;
    }

    public Boardgame.InputControllerType[] platforms;
    public ImageMapping[] images;
}
