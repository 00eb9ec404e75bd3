// Engine run-time part (the level scenes): the objects a level scene holds and the prefabs a level spawns.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;

namespace Player
{
    public static class Level
    {
        /// <summary>
        /// Prefabs and assets the level data names: each level's grid in the LevelRegistry (the asset LevelGrid_NAME), the
        /// board piece prefabs (Piece_ID) and the ability prefabs (Ability_KEY, from their data files).
        /// </summary>
        public static void RegisterPrefabs()
        {
            if (Get(GameData.Find("LevelRegistry"), "levels") is IList levels)
                for (int i = 0; i < levels.Count; i++)
                {
                    var entry = levels[i];
                    Set(entry, "levelGrid", GameData.Find("LevelGrid_" + Get(entry, "levelName")));
                    levels[i] = entry;
                }

            // The enemies' move and turn speed curves: a constant 1 when the curve's keys were not read from the data.
            var movement = GameData.Find("EnemyMovementConfig");
            foreach (var curve in new[] { "visibleEnemiesMoveSpeedMultiplier", "visibleEnemiesRotationSpeedMultiplier" })
                if (Get(movement, curve) is AnimationCurve c && c.length == 0) c.keys = new[] { new Keyframe(0, 1) };

            GameData.Built["Piece_HeroGuardian"] = () => Piece("HeroGuardian", hero: true);
            GameData.Built["Piece_HeroSorcerer"] = () => Piece("HeroSorcerer", hero: true);
            GameData.Built["Piece_HeroRogue"] = () => Piece("HeroRogue", hero: true);
            GameData.Built["Piece_HeroHunter"] = () => Piece("HeroHunter", hero: true);
            GameData.Built["Piece_HeroBard"] = () => Piece("HeroBard", hero: true);
            GameData.Built["Piece_HeroWarlock"] = () => Piece("HeroWarlock", hero: true);
            GameData.Built["Piece_HeroBarbarian"] = () => Piece("HeroBarbarian", hero: true);
            GameData.Built["Piece_Rat"] = () => Piece("Rat");
            GameData.Built["Piece_RatKing"] = () => Piece("RatKing");
            GameData.Built["Piece_WarlockMinion"] = () => Piece("WarlockMinion");
            foreach (var id in new[] { "ElvenQueen", "TheUnspoken", "TheUnheard", "RootLord", "DruidHoundMaster", "DruidArcher", "MotherCy" }) GameData.Built["Piece_" + id] = () => Piece(id);
            // The Town boss floor's boss (with the rig of its end sequence) and the six monsters its hands carry.
            GameData.Built["Piece_BossTown"] = () => Piece("BossTown", TownBoss);
            foreach (var id in new[] { "GiantSpider", "GiantSlime", "Brookmare", "SilentSentinel", "Cavetroll", "BigBoiMutant" }) GameData.Built["Piece_" + id] = () => Piece(id);
            // The walls the Town boss raises along the floor's wall placeholders (TownBossWallAbility): a blank breakable wall.
            GameData.Built["Piece_TownBreakableWall"] = () => Piece("TownBreakableWall", root => Interactable(root, "TownBreakableWall"));
            GameData.Built["Piece_EndLevelChest"] = () => Piece("EndLevelChest", EndLevelChest);
            GameData.Built["Piece_LevelEntrance"] = () => Piece("LevelEntrance", LevelEntrance);
            GameData.Built["Piece_LevelExit"] = () => Piece("LevelExit", LevelExit);
            GameData.Built["Piece_AltarOfBlessing"] = () => Piece("AltarOfBlessing", Poi);
            GameData.Built["Piece_TreasureChest"] = () => Piece("TreasureChest", root => { Poi(root); Interactable(root, "Chest"); });
            GameData.Built["Piece_GoldPile"] = () => Piece("GoldPile", root => Set(Interactable(root, "GoldPile"), "pieceCanStandOnTopOfMe", true));
            GameData.Built["Piece_Tombstone"] = () => Piece("Tombstone", root => Interactable(root, "Tombstone"));
            GameData.Built["Piece_Door1x1Tile"] = () => Piece("Door1x1Tile", root => Set(Interactable(root, "Door"), "blocksVisibility", true));
            // The Desert's boss floor: the dune leviathan's three heads and tail, the invisible wizard and Ralma, who points at the wizard (blank bodies).
            foreach (var id in new[] { "SnakeBoss", "SnakeTailBoss", "Ralma" }) GameData.Built["Piece_" + id] = () => Piece(id);
            // The wizard (and his doppelgangers) with the trail his shuffle, focus fire and zaps play (a blank particle system).
            GameData.Built["Piece_WizardBoss"] = () => Piece("WizardBoss", root => Add<ParticleSystem>(Tag(root, "Trail")));
            // The Mad Elven King's two hands (blank bodies with the rig their visual state handler moves).
            foreach (var id in new[] { "MadElvenKingHandLeft", "MadElvenKingHandRight" }) GameData.Built["Piece_" + id] = () => Piece(id, BossHand);

            GameData.Built["TileEffectsRegistry"] = TileEffectsRegistry;
            GameData.Built["AbovePieceInfo"] = AbovePieceInfo;
            GameData.Built["PlayerIndicatorBeam"] = () =>
            {
                var beam = PrefabRoot("PlayerIndicatorBeam");
                Set(Add(beam, "TurnIndicatorBeamView"), "beamRenderer", Renderer(beam));
                return Prefab(beam);
            };
            GameData.Built["PlayerIndicatorBase"] = () => { var b = PrefabRoot("PlayerIndicatorBase"); Add<ParticleSystem>(b); return Prefab(b); };
            GameData.Built["PoiArrow"] = () => Prefab(PrefabRoot("PoiArrow"));
            GameData.Built["DamageNumber"] = () =>
            {
                var number = PrefabRoot("DamageNumber");
                Add(number, "DamageNumber");
                Add<TMPro.TextMeshPro>(Obj("Text", number));
                return Prefab(number);
            };

            Abilities.RegisterPrefabs();
        }

        /// <summary>
        /// A level scene of the build list, as the level sequence names it: the roots LevelManager finds by path (LevelAssets,
        /// where pieces spawn, and Environment, the static pieces) and the LevelConfig holding the level's grid.
        /// </summary>
        public static void LevelScene(Scene scene)
        {
            Obj("LevelAssets");
            Obj("Environment");
            var config = Add(Obj("LevelConfig"), "LevelConfig");
            Set(config, "levelType", "Regular");
            Set(config, "generateTilesAtLevelStart", false);
            Set(config, "levelGrid", GameData.Find("LevelGrid_" + scene.name));
            Floor(GameData.Find("LevelGrid_" + scene.name) as LevelGrid);
        }

        /// <summary>
        /// The level's floor (the art is absent): one box collider per tile of its grid, its top at the tile's height, on the
        /// layer the game's grid builder reads for the tile's kind (TileWalkable; a wall tile on TileWall, one unit high).
        /// </summary>
        static void Floor(LevelGrid grid)
        {
            if (grid?.tilesArray == null) return;
            var floor = Obj("Floor");
            foreach (var tile in grid.tilesArray)
            {
                bool wall = (tile.flags & Boardgame.Data.TileFlags.BlocksWalking) != 0;
                var go = Obj($"Tile_{tile.gridPos.x}_{tile.gridPos.y}", floor);
                go.layer = LayerMask.NameToLayer(wall ? "TileWall" : "TileWalkable");
                go.transform.localPosition = tile.localPos;
                var box = Add<BoxCollider>(go);
                box.size = new Vector3(1f, wall ? 1f : 0.1f, 1f);
                box.center = new Vector3(0f, wall ? 0.5f : -0.05f, 0f);
            }
        }

        /// <summary>
        /// A board piece: AssembleBoardPiece and the tagged children it reads (height marker for the info above the piece,
        /// wobble animator, body renderer, base plate; a hero's figure with its animator).
        /// </summary>
        static GameObject Piece(string id, System.Action<GameObject> extra = null, bool hero = false)
        {
            var root = PrefabRoot("Piece_" + id);
            Add(root, "Boardgame.BoardPiece.AssembleBoardPiece");
            // The piece's own collider (the pointer's target, switched on and off by the fog of war).
            // A figure-sized box standing on the middle of the piece's tile.
            var box = Add<BoxCollider>(root);
            box.center = new Vector3(0, 0.5f, 0);
            box.size = new Vector3(0.6f, 1f, 0.6f);
            var wobble = Tag(root, "WobbleAnimator");
            Add<Animator>(wobble);
            Renderer(Tag(wobble, "BodyRenderer"));
            Renderer(Tag(root, "Baseplate"));
            Tag(wobble, "CharacterHeightMarker").transform.localPosition = new Vector3(0, 1, 0);
            if (hero) Add<Animator>(Tag(wobble, "HeroFigure"));
            extra?.Invoke(root);
            return Prefab(root);
        }

        /// <summary>A renderer with a blank material (the art is absent; the outline, base plate and beam code set its properties).</summary>
        static MeshRenderer Renderer(GameObject go)
        {
            var renderer = Add<MeshRenderer>(go);
            renderer.sharedMaterial = Blank(go.name);
            return renderer;
        }

        static GameObject Tag(GameObject parent, string tag)
        {
            var go = Obj(tag, parent);
            Set(Add(go, "Boardgame.BoardPiece.BoardPieceTag"), "tag", tag);
            return go;
        }

        /// <summary>The level entrance: the hero's start tile, one tile in front of it.</summary>
        static void LevelEntrance(GameObject root)
        {
            Add(root, "Boardgame.BoardPiece.BoardPieceLevelEntry");
            var start = Obj("StartTile", root);
            start.transform.localPosition = new Vector3(1, 0, 0);
            Set(Add(start, "Boardgame.EntryPointTile"), "tileType", "SpawnPlayer1");
        }

        /// <summary>The level exit: the interactable the heroes leave the level through.</summary>
        static void LevelExit(GameObject root)
        {
            var exit = Add(root, "Boardgame.Interactable");
            Set(exit, "type", "LevelExit");
            Set(exit, "showPoiArrow", true);
        }

        /// <summary>
        /// The end-level chest: an interactable, and the chest the final boss's key flies into (EndGameChest, with the
        /// PlayableDirector of its blank opening timeline and one lock on its lid). The one chest serves every adventure (every
        /// config's pieces are clones of the same data): the Forest's end sequences also read its ForestEndGameChest (two locks, the first
        /// boss's key goes into the first, the last boss's into the second, and a blank first lid), the Desert's its
        /// EndGameChestProvider (pointing at its own EndGameChest).
        /// </summary>
        static void EndLevelChest(GameObject root)
        {
            Interactable(root, "None");
            // The blank opening timeline plays once and stops (the Desert's sequence waits for the director to stop).
            var director = OnceDirector(root);
            var lockTransform = Obj("Lock", root);
            lockTransform.transform.localPosition = new Vector3(0, 0.5f, 0);
            var chest = Add(root, "Boardgame.EndGameChest");
            Set(chest, "lockPositionTransforms", new[] { lockTransform.transform });
            var secondLock = Obj("Lock2", root);
            secondLock.transform.localPosition = new Vector3(0.2f, 0.5f, 0);
            var forestChest = Add(root, "Boardgame.ForestEndGameChest");
            Set(forestChest, "lockPositionTransforms", new[] { lockTransform.transform, secondLock.transform });
            Set(forestChest, "firstLidGameObjects", new[] { Obj("FirstLid", root, false) });
            Set(Add(root, "Boardgame.EndGameChestProvider"), "endGameChest", chest);
        }

        /// <summary>
        /// The Desert boss's fake death (PrefabRegistry.desertBossFakeDeathSequenceTimeline): the holder the boss is moved under,
        /// three spawn points for its copies, the emit effect's place and the PlayableDirector of its blank timeline (plays once).
        /// </summary>
        public static GameObject DesertBossFakeDeathTimeline()
        {
            var root = PrefabRoot("DesertBossFakeDeathSequenceTimeline");
            var timeline = Add(root, "DesertBossFakeDeathSequenceTimeline");
            Set(timeline, "playableDirector", OnceDirector(root));
            Set(timeline, "bossPieceHolderTf", Obj("BossPieceHolder", root).transform);
            Set(timeline, "bossEmitVFXTransform", Obj("BossEmitVFX", root).transform);
            Set(timeline, "bossSpawnPoints", new[] { Obj("SpawnPoint0", root).transform, Obj("SpawnPoint1", root).transform, Obj("SpawnPoint2", root).transform });
            return Prefab(root);
        }

        /// <summary>
        /// The Town boss's end sequence rig (TownEndGameSequence finds it on the boss by name): an inactive child with a
        /// TownEndGameSequenceTimeline, the PlayableDirector of its blank timeline (played once, then stopped) and the two
        /// transforms the boss is held by while it plays; and the rig of its hands' intro.
        /// </summary>
        static void TownBoss(GameObject root)
        {
            var rig = Obj("TownEndGameSequenceTimeline", root, false);
            var timeline = Add(rig, "TownEndGameSequenceTimeline");
            Set(timeline, "playableDirector", OnceDirector(rig));
            var bossParent = Obj("IngameBossParent", rig);
            Set(timeline, "ingameBossParent", bossParent.transform);
            Set(timeline, "ingameBossPieceHolder", Obj("IngameBossPieceHolder", bossParent).transform);
            // The hands' intro (EnemyBossHandsIntro finds it on the boss by name): a blank timeline that plays once, no sounds.
            var intro = Add(Obj("MadElvenKingHandsIntroTimeline", root), "Boardgame.IntroSequences.MadElvenKingHandsIntroTimeline");
            Set(intro, "playableDirector", OnceDirector(intro.gameObject));
            var sounds = Add(intro.gameObject, "Boardgame.Sound.TimelineSoundTriggerController");
            Set(sounds, "timelineSoundTriggers", System.Array.CreateInstance(Type("Boardgame.Sound.TimelineSoundTrigger"), 0));
            Set(intro, "timelineSoundTriggerController", sounds);
        }

        /// <summary>
        /// A boss hand's rig (BossHandVisualStateHandler, the charge and smash sequences): the hand held in the air, tagged
        /// AttackAnimator, with its animator and the PersistentAnimatorBools the handler sets its poses on, and the crystal under
        /// its base plate (WobbleHolder/MadElvenKingHandCrystal), shown while the hand is up.
        /// </summary>
        static void BossHand(GameObject root)
        {
            var hand = Tag(root, "AttackAnimator");
            hand.transform.localPosition = new Vector3(0, 1.5f, 0);
            Set(Add(hand, "PersistentAnimatorBools"), "animator", Add<Animator>(hand));
            Obj("MadElvenKingHandCrystal", Obj("WobbleHolder", root));
        }

        /// <summary>The PlayableDirector of a blank timeline that waits to be played and stops once played (no play on awake, no hold).</summary>
        static UnityEngine.Playables.PlayableDirector OnceDirector(GameObject go)
        {
            var director = Add<UnityEngine.Playables.PlayableDirector>(go);
            director.playOnAwake = false;
            director.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.None;
            return director;
        }

        /// <summary>The views of the tile effects (gas, acid, web, water, ...): one blank tile overlay prefab for each.</summary>
        static GameObject TileEffectsRegistry()
        {
            var root = PrefabRoot("TileEffectsRegistry");
            var registry = Add(root, "Boardgame.TileEffectsRegistry");
            foreach (var field in new[] { "poisonousGas", "acidTrail", "spiderWeb", "waterTile", "targetTile", "wizardBossBlankTile", "corruptionTile", "wizardBossRevealedTile", "limitArenaTile", "limitArenaTileHint" })
            {
                var tile = PrefabRoot("TileEffect_" + field);
                Renderer(tile);
                Set(registry, field, Prefab(tile));
            }
            return Prefab(root);
        }

        /// <summary>An interactable of the given type, with the animator its open and closed states are shown on.</summary>
        static Component Interactable(GameObject root, string type)
        {
            var interactable = Add(root, "Boardgame.Interactable");
            Set(interactable, "type", type);
            Add<Animator>(Tag(root, "InteractableAnimator"));
            return interactable;
        }

        /// <summary>A point of interest the POI spawner may place (none is required on a level).</summary>
        static void Poi(GameObject root) => Set(Add(root, "PoiConfig"), "requireAtLeastOne", false);

        /// <summary>
        /// The info above every piece (CommonRegistry.abovePieceInfo): health bar, status effect views, key view, powder bars,
        /// the name plates and the grabbed-piece HUD, under PlayerFacing/HeightAlignedViews. The views start hidden (each
        /// shows when its piece needs it; the ones a piece does not use are destroyed unwoken).
        /// </summary>
        /// <summary>The views above a piece are stacked by height (HeightAlignable on each).</summary>
        const string Stacked = "Boardgame.Ui.HeightAlignable";

        static GameObject AbovePieceInfo()
        {
            var root = PrefabRoot("AbovePieceInfo");
            var info = Add(root, "Boardgame.BoardPiece.AbovePieceInfo");
            var facing = Obj("PlayerFacing", root);
            var views = Obj("HeightAlignedViews", facing);
            Set(info, "playerFacingTrans", facing.transform);
            Set(info, "heightAlignmentBasePositionTf", views.transform);

            var health = Child(views, "HealthBar", "Boardgame.BoardPiece.HealthBarController", false);
            var bar = HealthBar();
            foreach (var f in new[] { "defaultHealthBarPrefab", "armoredHealthBarPrefab", "magicArmoredBarPrefab", "magicHealthBarPrefab", "barkArmorHealthBarPrefab", "downedHealthBarPrefab" })
                Set(health, f, bar);
            Set(info, "healthBarController", health);

            Set(info, "statusEffectSmallIconsCycleView", SmallIcons(views));
            Set(info, "statusEffectTransitionView", StatusIconView(views, "StatusEffectTransition", "Boardgame.Ui.StatusEffectTransitionView"));
            Set(info, "statusEffectCycleView", StatusIconView(views, "StatusEffectCycle", "Boardgame.Ui.StatusEffectCycleView"));
            var downed = Child(views, "StatusEffectDowned", "Boardgame.Ui.StatusEffectDownedView", false);
            Add(downed.gameObject, Stacked);
            var deathIn = Obj("DeathIn", downed.gameObject);
            Add<TMPro.TextMeshPro>(Obj("Text", deathIn));
            Add<TMPro.TextMeshPro>(Obj("TurnsText", deathIn));
            Add<TMPro.TextMeshPro>(Obj("DownedText", downed.gameObject));
            Obj("Skull", downed.gameObject);
            Set(info, "statusEffectDownedView", downed);

            foreach (var (field, type) in new[] { ("cardPowderBar", "Boardgame.Ui.CardPowderBar"), ("minionPowderBar", "Boardgame.Ui.MinionPowderBar") })
            {
                var powder = Child(views, field, type, false);
                Add(powder.gameObject, Stacked);
                Set(powder, "fillScalerTrans", Obj("Fill", powder.gameObject).transform);
                Set(info, field, powder);
            }
            Set(info, "playerNameView", NamePlate(views, "PlayerName"));
            Set(info, "nonPlayerNameView", NamePlate(views, "NonPlayerName"));
            Set(info, "grabbedPieceHudInstantiator", Add(root, "Boardgame.Ui.GrabbedPieceHudInstantiator"));

            var keyView = PrefabRoot("StatusEffectKeyView");
            var key = Add(keyView, "Boardgame.Ui.StatusEffectKeyView");
            Add(keyView, Stacked);
            Set(key, "regularKey", Obj("RegularKey", keyView));
            // The final boss's key (EndGameKeyObject): it leaves the boss when the boss dies and flies into the end chest.
            var endChestKey = Obj("EndChestKey", keyView);
            Add(endChestKey, "EndGameKeyObject");
            Set(key, "endChestKey", endChestKey);
            Prefab(keyView);
            var keyConfig = ScriptableObject.CreateInstance(Type("Boardgame.Ui.AbovePieceInfoKeyConfig"));
            Set(keyConfig, "keyStatusEffectKeyViewGO", keyView);
            Set(keyConfig, "bossKeyStatusEffectKeyViewGO", keyView);
            var container = ScriptableObject.CreateInstance(Type("Boardgame.Ui.AbovePieceInfoConfigContainer"));
            var entries = System.Array.CreateInstance(Type("Boardgame.Ui.EntryWithGameConfig"), System.Enum.GetValues(Type("Boardgame.GameConfigType")).Length);
            int i = 0;
            foreach (var config in System.Enum.GetValues(Type("Boardgame.GameConfigType")))
            {
                var entry = entries.GetValue(i);
                Set(entry, "gameConfigType", config);
                Set(entry, "keyConfig", keyConfig);
                entries.SetValue(entry, i++);
            }
            Set(container, "configs", entries);
            Set(info, "configContainer", container);
            return Prefab(root);
        }

        /// <summary>The health bar (HealthBarUI): its canvas with the plate, the first hp bar, the armor bar and the hp text.</summary>
        static Component HealthBar()
        {
            var root = PrefabRoot("HealthBar");
            var ui = Add(root, "Boardgame.BoardPiece.HealthBarUI");
            Add(root, Stacked);
            var canvas = Obj("Canvas", root);
            Add<Canvas>(canvas);
            Add<RectTransform>(Obj("BG", canvas));
            var bars = Obj("Bars", canvas);
            Add<UnityEngine.UI.Image>(Obj("hp0", bars));
            Add<UnityEngine.UI.Image>(Obj("armor", bars));
            Add<TMPro.TextMeshProUGUI>(Obj("HPText", canvas));
            Prefab(root);
            return ui;
        }

        /// <summary>A status effect icon view: StatusIcon (Turn, Text, Sprite) and EffectLabel (Text).</summary>
        static Component StatusIconView(GameObject parent, string name, string type)
        {
            var view = Child(parent, name, type, false);
            Add(view.gameObject, Stacked);
            var icon = Obj("StatusIcon", view.gameObject);
            Obj("Turn", icon);
            Add<TMPro.TextMeshPro>(Obj("Text", icon));
            Add<SpriteRenderer>(Obj("Sprite", icon));
            Add<TMPro.TextMeshPro>(Obj("Text", Obj("EffectLabel", view.gameObject)));
            return view;
        }

        /// <summary>The small status icons: StatusIcons/icon0..icon6, each with its sprite, Turn and Text.</summary>
        static Component SmallIcons(GameObject parent)
        {
            var view = Child(parent, "StatusEffectSmallIcons", "Boardgame.Ui.StatusEffectSmallIconsCycleView", false);
            Add(view.gameObject, Stacked);
            var icons = Obj("StatusIcons", view.gameObject);
            for (int i = 0; i < 7; i++)
            {
                var icon = Obj("icon" + i, icons);
                Add<SpriteRenderer>(Obj("Sprite", icon));
                Obj("Turn", icon);
                Add<TMPro.TextMeshPro>(Obj("Text", icon));
                Add(icon, "StatusEffectSmallIcon");
            }
            return view;
        }

        /// <summary>A name plate (Name3dView): its middle, left and right parts and the name text.</summary>
        static Component NamePlate(GameObject parent, string name)
        {
            var view = Child(parent, name, "Boardgame.Ui.Name3dView", false);
            Add(view.gameObject, Stacked);
            foreach (var part in new[] { "middle", "left", "right" }) Obj(part, view.gameObject);
            Add<TMPro.TextMeshPro>(Obj("name", view.gameObject));
            Set(view, "maxNumberOfLetters", 24);
            return view;
        }
    }
}
