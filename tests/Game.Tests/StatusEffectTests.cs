using System.Collections.Generic;
using Boardgame;
using Boardgame.Achievements;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.Testing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("RulesEngine")]
    public class StatusEffectTests
    {
        private class Idle : GameState
        {
            public override bool AllowedTransitionTo(GameState toState) => false;
        }

        [Fact]
        public void AnEndedEffectLeavesNoDiseaseBehind()
        {
            // The rules core wired as in RulesTests (GameStartup's and RoomSession's parts), one hero on it.
            EngineLoop.Reset();
            var context = new GameContext();
            context.networkController = new GameObject("net").AddComponent<PhotonNetworkController>();
            Prototyping.RG.Initialize_Ticker_CoroutineRunner();
            context.pieceAndTurnController = new PieceAndTurnController(context);
            context.gameStateMachine = new GameStateMachine(new Idle());
            context.gameStateMachine.SetNewRoomSession(RoomSession.CreateForDemeo(new AchievementController(null, null, context, new List<Achievement>()),
                context.pieceAndTurnController, null, context.gameStateMachine, null));
            StatusEffect.pieceAndTurnController = context.pieceAndTurnController;
            var grid = ScriptableObject.CreateInstance<LevelGrid>();
            grid.Set2DArray(new Tile[,] { { new Tile(0, 0) { flags = TileFlags.Walkable } } });
            context.boardModel.SetData(grid.CreateTileSet());
            var config = BrainTest.ConfigurePieceConfigDTO().SetupPlayer().Build().pieceConfigDTO;
            var hero = Piece.CreatePiece(config, DataKeys.BoardPieceId.HeroSorcerer, 7, new IntPoint2D(0, 0), 0, team: Team.One);
            context.pieceAndTurnController.AddPiece(new PlayerId(1), hero);
            hero.GameObject = new GameObject("HeroSorcerer");   // the piece's model, as PieceSpawner gives it
            hero.effectSink.SetOwner(hero);   // as the model's StatusEffectsController does

            // A healing potion's Heal ends with the turn; its dissipation adds the config's follow-up
            // effect, which Heal has none of (StatusEffectsConfig).
            MotherbrainAudio.DisableSounds = true;   // no sound groups here
            try
            {
                hero.EnableEffectState(DataKeys.EffectStateType.Heal);
                hero.effectSink.RemoveStatusEffect(DataKeys.EffectStateType.Heal);
            }
            finally { MotherbrainAudio.DisableSounds = false; }

            Assert.False(hero.HasEffectState(DataKeys.EffectStateType.Heal));
            Assert.False(hero.HasEffectState(DataKeys.EffectStateType.Diseased));
        }
    }
}
