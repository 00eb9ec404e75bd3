/*
 * Sets up the PVP in-game tutorial. It finds the team-one spawn tile in the loaded level, requests
 * spawns of two team-one heroes for the local player, registers a one-hero AI on team two and
 * requests the tutorial shop. Spawns, team assignment and the shop all go out as requests through
 * the SerializableEventQueue rather than changing the board directly, so their effect depends on
 * how the queue handles them.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using System;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;

public class PVPInGameTutorialController
{
    private readonly BoardModel boardModel;
    private readonly LevelManager levelManager;
    private readonly SerializableEventQueue serializableEventQueue;
    private readonly PlayerAIController playerAIController;

    public PVPInGameTutorialController(BoardModel boardModel, LevelManager levelManager, SerializableEventQueue serializableEventQueue, PlayerAIController playerAIController)
    {
        this.boardModel = boardModel;
        this.levelManager = levelManager;
        this.serializableEventQueue = serializableEventQueue;
        this.playerAIController = playerAIController;
    }

    public void StartPVPInGameTutorial()
    {
        // This throws if the level has no team-one spawn point, so nothing below is requested in
        // that case.
        var spawnPoint = GetPlayerHeroSpawnPoint();
        // Spawn player heroes
        SpawnPlayerHero(DataKeys.BoardPieceId.HeroGuardian, spawnPoint, 0f);
        // The sorcerer takes the tile one step along x from the guardian; for example, (4, 2)
        // becomes (5, 2).
        SpawnPlayerHero(DataKeys.BoardPieceId.HeroSorcerer, spawnPoint + new IntPoint2D(1, 0), 0f);

        // Spawn Ai opponent
        SpawnAIOpponent();

        ShowTutorialShop();
    }

    public void SpawnAIOpponent()
    {
        // The AI hero lists no units or cards, and its gold budgets are not assigned here.
        playerAIController.AddPlayerAI(Team.Two, new PlayerAiConfig
        {
            PlayerName = "Alvar",
            Heroes = new[]
            {
                new PlayerAiHeroConfig {
                    HeroId = DataKeys.BoardPieceId.HeroGuardian,
                    UnitsToBring = new DataKeys.BoardPieceId[0],
                    CardsToBring = new DataKeys.AbilityKey[0],
                }
            }
        });
    }

    public void SpawnPlayerHero(DataKeys.BoardPieceId heroType, IntPoint2D tile, float rotation)
    {
        var spawnSettings = new PieceSpawnSettings(heroType, Boardgame.BoardEntities.Team.One)
                .SetSpawnTile(tile)
                .SetFixedRotation(rotation);
        // The owner and a freshly allocated network id are set on the settings before the spawn
        // event is built from them.
        spawnSettings.SetPlayerId(PlayerHub.MyPlayerID);
        spawnSettings.SetNetworkId(PieceSpawner.AllocateNetworkIdentifier());

        serializableEventQueue.SendEventRequest(SerializableEvent.CreatePieceSpawned(spawnSettings));

        serializableEventQueue.SendEventRequest(
            new SerializableEventSetPlayerTeam(PlayerHub.MyPlayerID, Team.One)
        );
    }

    public void ShowTutorialShop()
    {
        serializableEventQueue.SendEventRequest(SerializableEvent.CreateShowPVPTutorialShop());
    }

    public IntPoint2D GetPlayerHeroSpawnPoint()
    {
        // Returns the first team-one spawn point found among the level assets' children, converted
        // to a tile; any later team-one points are ignored.
        foreach (var teamSpawnPoint in levelManager.currentLevelSceneReferences.levelAssets.GetComponentsInChildren<TeamSpawnPoint>())
        {
            if (teamSpawnPoint.team == Team.One)
            {
                return boardModel.GetTileCoordinatesAtLocalPos(teamSpawnPoint.transform.position);
            }
        }

        throw new Exception(
            "No team spawn point set in the onboarding level " + levelManager.currentLevelSceneReferences.levelName);
    }
}
