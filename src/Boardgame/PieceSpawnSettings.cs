/*
 * Describes one board piece to spawn: kind, team, owner, tile, rotation, network ID, and optional
 * health, armor, inventory, status effects and AI behaviours. It is built through chained setters
 * that each return the same object. Placement helpers choose a tile against a TransientBoardState
 * and mark the footprint occupied there, so later searches on the same board state avoid it.
 * IsValid is the gate before spawning, and on the master client it also assigns a missing network
 * ID. SerializeTo and DeserializeFrom share one binary layout in which boolean flags decide which
 * optional sections follow, so the two methods must change together.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using DataKeys;
using System;
using System.IO;
using System.Text;
using Utils;

namespace Boardgame 
{
    public class PieceSpawnSettings
    {
        /// <summary>
        /// Enum values cross the wire as ints in SerializeTo, so reordering or inserting members
        /// changes what existing data and other clients decode.
        /// </summary>
        public enum SpawnParticleEffect
        {
            None,
            DefaultPoof,
            DropFromRoof,
            EmergeFromGround,
            SummoningRift
        }

        /// <summary>
        /// StartingArea lets IsValid accept an unset tile; Normal requires one.
        /// </summary>
        public enum PositionType
        {
            Normal,
            StartingArea
        }

        /// <summary>
        /// Only EnableAndWakeUp makes WakeupOnSpawn true; both non-None values make
        /// BloodhoundEnabled true.
        /// </summary>
        public enum BloodHoundStatus
        {
            None,
            Enabled,
            EnableAndWakeUp
        }

        public PlayerId playerId { get; private set; } = new PlayerId(0);
        public DataKeys.BoardPieceId boardPieceId { get; private set; }
        public float rotation { get; private set; }
        /// <summary>
        /// Zero means unassigned; see NetworkID and IsValid.
        /// </summary>
        public int networkID { get; private set; }
        public int aliveForRounds { get; private set; }

        public IntPoint2D pos { get; private set; }
        public SpawnParticleEffect spawnParticleEffect { get; private set; }
        public List<EffectStateType> statusEffects { get; private set; }
        
        /// <summary>
        /// Private, but still serialized as an int alongside the public fields.
        /// </summary>
        private BloodHoundStatus bloodhoundStatus;
        
        public BoardPiece.PieceVisualState visualState { get; private set; }

        public List <BehaviourWithData> aiBehaviours { get; private set; }

        public bool BloodhoundEnabled => bloodhoundStatus != BloodHoundStatus.None;
        public bool WakeupOnSpawn => bloodhoundStatus == BloodHoundStatus.EnableAndWakeUp;
        public bool FreeActionOnWakeUp { get; private set; }
        public bool SetHealth { get; private set; }
        public bool SetArmor { get; private set; }
        public bool HasInventory { get; private set; }
        public PositionType WhereToSpawn { get; private set; }
        /// <summary>
        /// Defaults to 1; DeserializeFrom always overwrites it with the sent value.
        /// </summary>
        public float MaxHealthMultiplier { get; private set; } = 1f;
        public int Health { get; private set; }
        public int Armor { get; private set; }
        public Inventory Inventory { get; private set; }
        public Team Team { get; set; }
        /// <summary>
        /// Null and empty both serialize as a count of 0 and come back as null.
        /// </summary>
        public int[] AssociatedPieces { get; set; }
        
        public bool WasResurrected { get; set; }

        /// <summary>
        /// A flag meaning a non-zero ID has been set; the ID value itself is networkID.
        /// </summary>
        public bool NetworkID => networkID != 0;
        /// <summary>
        /// These two decide both the flags SerializeTo writes and whether the list sections follow.
        /// </summary>
        public bool HasStatusEffects => statusEffects != null && statusEffects.Count > 0;
        public bool HasAiBehaviours => aiBehaviours != null && aiBehaviours.Count > 0;

        /// <summary>
        /// One builder shared by every instance; ToString clears and reuses it on each call.
        /// </summary>
        protected static StringBuilder stringBuilder = new StringBuilder(100);

        /// <summary>
        /// Serialized as the behaviour's int value followed by data.
        /// </summary>
        public struct BehaviourWithData
        {
            public Behaviour behaviour;
            public int data;
        }
        
        /// <summary>
        /// Used by SpawnInStartingArea and DeserializeFrom, which fill in every field they need.
        /// Here pos keeps its default rather than IntPoint2D.Invalid.
        /// </summary>
        private PieceSpawnSettings()
        {
        }

        /// <summary>
        /// pos starts as IntPoint2D.Invalid, so with the default Normal placement IsValid fails
        /// until a tile is found or set.
        /// </summary>
        public PieceSpawnSettings(BoardPieceId boardPieceId, Team team)
        {
            this.boardPieceId = boardPieceId;
            this.pos = IntPoint2D.Invalid;
            this.rotation = 0;
            this.Team = team;
        }
        
        public PieceSpawnSettings SetInventory(Inventory inventory)
        {
            // HasInventory mirrors whether an inventory is present and gates the inventory section
            // in SerializeTo.
            HasInventory = inventory != null;
            Inventory = inventory;
            return this;
        }

        public PieceSpawnSettings SetOverrideHealth(int overrideHealth)
        {
            Health = overrideHealth;
            // The flag, not the value, decides whether Health is serialized, so an override of 0
            // still applies.
            SetHealth = true;
            return this;
        }
        
        public PieceSpawnSettings SetPlayerId(PlayerId newPlayerId) {
            playerId = newPlayerId;
            return this;
        }

        public PieceSpawnSettings SetNetworkId(int photonId)
        {
            networkID = photonId;
            return this;
        }
        
        public PieceSpawnSettings SetSpawnArmor(int armorOverride)
        {
            // Same flag pattern as SetOverrideHealth: Armor is serialized only when SetArmor is
            // true.
            SetArmor = true;
            Armor = armorOverride;
            return this;
        }

        public PieceSpawnSettings SetMaxHealthMultiplier(float MaxHealthMultiplierOverride)
        {
            MaxHealthMultiplier = MaxHealthMultiplierOverride;
            return this;
        }
        
        public PieceSpawnSettings AddEffectState(EffectStateType statusEffect)
        {
            // Created on first add; duplicates are kept, so one effect can appear more than once.
            statusEffects ??= new List<EffectStateType>();
            statusEffects.Add(statusEffect);
            return this;
        }
        /// <summary>
        /// The tile stays invalid; StartingArea placement makes IsValid skip the position check.
        /// </summary>
        public static PieceSpawnSettings SpawnInStartingArea(BoardPieceId boardPieceId, Team team)
        {
            return new PieceSpawnSettings
            {
                boardPieceId = boardPieceId,
                pos = IntPoint2D.Invalid,
                rotation = 0f,
                playerId = new PlayerId(0),
                Team = team,
                WhereToSpawn = PositionType.StartingArea
            };
        }

        public PieceSpawnSettings RemoveEffectState(EffectStateType statusEffect)
        {
            if (statusEffects == null)
            {
                return this;
            }
            // Walks backwards so RemoveAt never shifts an unvisited element into the current
            // index. Every occurrence goes, e.g. [A, B, A] minus A leaves [B]. A null list is a
            // no-op.
            for (var i = statusEffects.Count - 1; i >= 0; i--)
            {
                if (statusEffects[i] == statusEffect)
                {
                    statusEffects.RemoveAt(i);
                }
            }
            return this;
        }
        
        public PieceSpawnSettings SetVisualState(BoardPiece.PieceVisualState visualState)
        {
            this.visualState = visualState;
            return this;
        }

        public PieceSpawnSettings ApplySummoningSickness()
        {
            // Goes through AddEffectState, so repeated calls add repeated entries.
            return AddEffectState(EffectStateType.SummoningSickness);
        }
        
        /// <summary>
        /// With no argument, the bloodhound is enabled without waking the piece.
        /// </summary>
        public PieceSpawnSettings SetHasBloodhound(BloodHoundStatus status = BloodHoundStatus.Enabled)
        {
            bloodhoundStatus = status;
            return this;
        }
        
        public PieceSpawnSettings SetFreeActionOnWakeUp(bool freeAction)
        {
            FreeActionOnWakeUp = freeAction;
            return this;
        }

        public PieceSpawnSettings AddAiBehaviour(Behaviour behaviour, int data = 0)
        {
            aiBehaviours ??= new List<BehaviourWithData>();
            aiBehaviours.Add(new BehaviourWithData {behaviour = behaviour, data = data});
            return this;
        }

        public PieceSpawnSettings SetDefaultSpawnPoofFX()
        {
            return SetSpawnParticleEffect(SpawnParticleEffect.DefaultPoof);
        }

        public PieceSpawnSettings SetSpawnParticleEffect(SpawnParticleEffect effect)
        {
            spawnParticleEffect = effect;
            return this;
        }
        
        public PieceSpawnSettings SetAliveForRounds(int aliveForRounds)
        {
            this.aliveForRounds = aliveForRounds;
            return this;
        }

        public PieceSpawnSettings SetFixedRotation(float angles)
        {
            rotation = angles;
            return this;
        }

        public PieceSpawnSettings SetRandomRotation(IRnd rng)
        {
            // Bounds are 0 and 360 degrees, with endpoint handling left to IRnd.Range.
            rotation = rng.Range(0f, 360f);
            return this;
        }

        public void FindFreeSpawnTileWithinRect(TileRect rect, TileRect pieceSize, IRnd rnd, ref TransientBoardState boardState)
        {
            // Reset first, so a failed search or a non-master caller always ends with an invalid
            // tile, and IsValid then fails for Normal placement.
            pos = IntPoint2D.Invalid;
            if (!GameStateMachine.IsMasterClient)
            {
                return;
            }

            // The pre-decrement in the loop gives at most 19 random tries: attemps goes 19, 18 … 1
            // and the loop stops at 0.
            const int MAX_ATTEMPS = 20;
            var attemps = MAX_ATTEMPS;

            var x0 = rect.min.x;
            // Upper bounds shrink by the footprint size minus one so the far edge cannot pass
            // rect.max. For example, rect.max.x 10 and a 3-wide piece give x1 = 8.
            var x1 = rect.max.x - (pieceSize.IsOneByOne ? 0 : pieceSize.Size.x - 1);
            var y0 = rect.min.y;
            var y1 = rect.max.y - (pieceSize.IsOneByOne ? 0 : pieceSize.Size.y - 1);

            var position = new IntPoint2D();
            while (--attemps > 0)
            {
                position.x = rnd.Range(x0, x1);
                position.y = rnd.Range(y0, y1);

                // The footprint is moved to the candidate with GetMoveTo. That moved rect is
                // tested and, on success, marked occupied.
                pieceSize = pieceSize.GetMoveTo(position);
                if (boardState.CanSpawn(pieceSize, TransientBoardState.Flag.LevelEntry))
                {
                    // Marking the rect lets the next search against the same boardState avoid this
                    // piece.
                    boardState.MarkTileRectAsOccupied(pieceSize);
                    pos = position;
                    return;
                }
            }
        }

        public PieceSpawnSettings FindFreeSpawnTile(TileRect startPos, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState, BoardModel boardModel, int maxDistance = 1, TransientBoardState.Flag filterFlags = TransientBoardState.Flag.LevelEntry)
        {
            // maxDistance and filterFlags go straight to BoardModel's search.
            var freePos = boardModel.TryFindFreeSpawnPoint(startPos, maxDistance, boardState, filterFlags);
            if (freePos == TileRect.Invalid)
            {
                // On failure pos keeps whatever it held before, and nothing is marked occupied.
                Prototyping.RG.LogError($"Could not find a free spawnPosition from {startPos.ToString()} with maxDistance {maxDistance.ToString()}");
                return this;
            }
            
            // Only the found rect's min corner is kept; the occupied footprint is rebuilt from the
            // piece config's TileSize.
            pos = freePos.min;

            var pieceConfig = pieceConfigProvider.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig);
            var occupiedRect = new TileRect(pos, pieceConfig.TileSize);
            
            boardState.MarkTileRectAsOccupied(occupiedRect);
            
            return this;
        }
        
        public PieceSpawnSettings FindFreeSpawnTileFurtherThanMaxDistance(TileRect startPos, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState, BoardModel boardModel, int maxDistance = 1, TransientBoardState.Flag filterFlags = TransientBoardState.Flag.LevelEntry)
        {
            // Both calls return this object, so settings is always the same instance. If the first
            // search leaves it invalid, one more search runs with maxDistance + 1 (e.g. 1, then
            // 2), and there is no further widening. A missing network ID on a non-master client
            // also fails IsValid and triggers the retry; on the master, IsValid may assign an ID
            // as a side effect.
            var settings = FindFreeSpawnTile(startPos, pieceConfigProvider, ref boardState, boardModel, maxDistance, filterFlags);
            if (!settings.IsValid())
            {
                ++maxDistance;
                settings = FindFreeSpawnTile(startPos, pieceConfigProvider, ref boardState, boardModel, maxDistance, filterFlags);
            }
            
            return settings;
        }
        
        public PieceSpawnSettings SetSpawnTile(IntPoint2D pos)
        {
            this.pos = pos;
            return this;
        }

        public void UpdateSpawnPosition(ref TransientBoardState boardState, List<IntPoint2D> startingPoints, IntPoint2D boardSize)
        {
            // When no starting point is spawnable, pos is left unchanged.
            var pointOpt = FindClosestFreePoint(ref boardState, startingPoints, boardSize);
            if (pointOpt != null)
            {
                pos = pointOpt.Value;
            }
        }
        
        private IntPoint2D? FindClosestFreePoint(ref TransientBoardState boardState, List<IntPoint2D> points, IntPoint2D boardSize)
        {
            // Integer halves, e.g. a 9×8 board gives (4, 4).
            var middlePoint = new IntPoint2D(boardSize.x/2, boardSize.y/2);
            IntPoint2D? closestPoint = default;

            for (var i = 0; i < points.Count; i++)
            {
                var point = points[i];

                if (boardState.CanSpawn(point, TransientBoardState.Flag.LevelEntry))
                {
                    // Strict < keeps the earlier point on ties. With centre (4, 4), (4, 5) has
                    // squared distance 1 and (2, 4) has 4, so (4, 5) wins. Squared distances keep
                    // the same order as real distances without square roots.
                    if (closestPoint == null || DistanceSquaredBetween(middlePoint, point) < DistanceSquaredBetween(middlePoint, closestPoint.Value))
                    {
                        closestPoint = point;
                    }
                }
            }
            return closestPoint;
        }
        
        private int DistanceSquaredBetween(IntPoint2D a, IntPoint2D b)
        {
            return (a.x - b.x)*(a.x - b.x) + (a.y - b.y)*(a.y - b.y);
        }
        

        public bool IsValid()
        {
            // A missing tile only fails Normal placement; StartingArea pieces pass without one.
            if (pos == IntPoint2D.Invalid && WhereToSpawn == PositionType.Normal)
            {
                return false;
            }
            
            // This check is not pure. On the master client a missing ID is logged and then
            // allocated from PieceSpawner, so a later call sees it set. Other clients cannot
            // allocate and get false.
            if (!NetworkID)
            {
                if(!GameStateMachine.IsMasterClient) return false;
                Prototyping.RG.LogError($"PieceSpawnSettings did not have NetworkID set");
                SetNetworkId(PieceSpawner.AllocateNetworkIdentifier());
            }
            return true;
        }

        public void CheckSpawnSettingsAreValidOrThrow()
        {
            // IsValid may assign a network ID before this decides.
            if (!IsValid())
            {
                throw new Exception($"Not valid piece spawn settings!! photonId {networkID}, tile {pos}");
            }
        }

        public bool UpdatesFogOfWar(IPieceConfigProvider pieceConfigProvider)
        {
            // Looks up the piece config for MotherbrainGlobalVars.CurrentConfig on every call.
            return pieceConfigProvider.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig).HasPieceType(PieceType.UpdateFogOfWar);
        }

        public void SerializeTo(BinaryWriter binaryWriter)
        {
            // Layout: fixed fields, then five flags, then status effects (if flagged), visual
            // state (always), and AI behaviours, health, armor and inventory (each if flagged). It
            // ends with the associated-piece count and IDs. DeserializeFrom reads in exactly this
            // order.
            binaryWriter.Write((int)boardPieceId);
            binaryWriter.Write(pos.x);
            binaryWriter.Write(pos.y);
            binaryWriter.Write(rotation);
            binaryWriter.Write(playerId.Value);
            binaryWriter.Write(networkID);
            binaryWriter.Write(aliveForRounds);
            binaryWriter.Write((int)spawnParticleEffect);
            binaryWriter.Write((int)bloodhoundStatus);
            binaryWriter.Write((int)Team);
            binaryWriter.Write((int)WhereToSpawn);
            binaryWriter.Write(FreeActionOnWakeUp);
            binaryWriter.Write(WasResurrected);
            binaryWriter.Write(MaxHealthMultiplier);
            binaryWriter.Write(HasStatusEffects);
            binaryWriter.Write(HasAiBehaviours);
            binaryWriter.Write(SetHealth);
            binaryWriter.Write(SetArmor);
            binaryWriter.Write(HasInventory);
            
            if (HasStatusEffects)
            {
                binaryWriter.Write(statusEffects.Count);
                for (var i = 0; i < statusEffects.Count; i++)
                {
                    binaryWriter.Write((int)statusEffects[i]);
                }
            }
            
            // Written even when no status effects exist, between the two optional list sections.
            binaryWriter.Write((int)visualState.data);
            
            if (HasAiBehaviours)
            {
                binaryWriter.Write(aiBehaviours.Count);
                for (var i = 0; i < aiBehaviours.Count; i++)
                {
                    binaryWriter.Write((int)aiBehaviours[i].behaviour);
                    binaryWriter.Write(aiBehaviours[i].data);
                }
            }
            
            if (SetHealth)
            {
                binaryWriter.Write(Health);
            }
            
            if (SetArmor)
            {
                binaryWriter.Write(Armor);
            }
            
            if (HasInventory)
            {
                // Inventory is written through GameStateBinaryWriter's decorated writer and read
                // back by Inventory.Deserialize, so the two formats must agree.
                GameStateBinaryWriter.GetDecoratedWriter(binaryWriter).Serialize(Inventory);
            }
            
            // The count is always written, 0 for both null and empty.
            var assocPiecesCount = AssociatedPieces?.Length ?? 0;
            binaryWriter.Write(assocPiecesCount);
            if (assocPiecesCount > 0)
            {
                for (var i = 0; i < assocPiecesCount; i++)
                {
                    binaryWriter.Write(AssociatedPieces[i]);
                }
            }
        }

        public static PieceSpawnSettings DeserializeFrom(BinaryReader binaryReader)
        {
            // The private constructor is used so that every field comes from the stream.
            PieceSpawnSettings pieceSpawnSettings = new PieceSpawnSettings();
            pieceSpawnSettings.boardPieceId = (DataKeys.BoardPieceId) binaryReader.ReadInt32();
            // C# evaluates arguments left to right, so x is read before y, matching the write
            // order.
            pieceSpawnSettings.pos = new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32());
            pieceSpawnSettings.rotation = binaryReader.ReadSingle();
            pieceSpawnSettings.playerId = new PlayerId(binaryReader.ReadInt32());
            pieceSpawnSettings.networkID = binaryReader.ReadInt32();
            pieceSpawnSettings.aliveForRounds = binaryReader.ReadInt32();
            pieceSpawnSettings.spawnParticleEffect = (SpawnParticleEffect) binaryReader.ReadInt32();
            pieceSpawnSettings.bloodhoundStatus = (BloodHoundStatus) binaryReader.ReadInt32();
            pieceSpawnSettings.Team = (Team) binaryReader.ReadInt32();
            pieceSpawnSettings.WhereToSpawn = (PositionType) binaryReader.ReadInt32();
            pieceSpawnSettings.FreeActionOnWakeUp = binaryReader.ReadBoolean();
            pieceSpawnSettings.WasResurrected = binaryReader.ReadBoolean();
            pieceSpawnSettings.MaxHealthMultiplier = binaryReader.ReadSingle();

            // The two list flags go into locals because HasStatusEffects and HasAiBehaviours are
            // computed from the lists, which AddEffectState and AddAiBehaviour fill below.
            var hasStatusEffects = binaryReader.ReadBoolean();
            var hasAiBehaviours = binaryReader.ReadBoolean();
            pieceSpawnSettings.SetHealth = binaryReader.ReadBoolean();
            pieceSpawnSettings.SetArmor = binaryReader.ReadBoolean();
            pieceSpawnSettings.HasInventory = binaryReader.ReadBoolean();

            if (hasStatusEffects)
            {
                var count = binaryReader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    pieceSpawnSettings.AddEffectState((EffectStateType) binaryReader.ReadInt32());
                }
            }

            pieceSpawnSettings.SetVisualState(new BoardPiece.PieceVisualState((BoardPiece.PieceVisualStateFlag)binaryReader.ReadInt32()));
            
            if (hasAiBehaviours)
            {
                var count = binaryReader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    // Left-to-right argument evaluation reads the behaviour before its data, as
                    // they were written.
                    pieceSpawnSettings.AddAiBehaviour((Behaviour) binaryReader.ReadInt32(), binaryReader.ReadInt32());
                }
            }
            
            if (pieceSpawnSettings.SetHealth)
            {
                pieceSpawnSettings.Health = binaryReader.ReadInt32();
            }
            
            if (pieceSpawnSettings.SetArmor)
            {
                pieceSpawnSettings.Armor = binaryReader.ReadInt32();
            }
            
            if (pieceSpawnSettings.HasInventory)
            {
                pieceSpawnSettings.Inventory = Inventory.Deserialize(binaryReader);
            }
            
            // A count of 0 leaves AssociatedPieces null.
            var assocPiecesCount = binaryReader.ReadInt32();
            if (assocPiecesCount > 0)
            {
                var associatedPieces = new List<int>();
                for (var i = 0; i <assocPiecesCount; i++)
                {
                    associatedPieces.Add(binaryReader.ReadInt32());
                }
                pieceSpawnSettings.AssociatedPieces = associatedPieces.ToArray();
            }
            return pieceSpawnSettings;
        }

        public override string ToString()
        {
            // The static builder is cleared first because every instance shares it.
            stringBuilder.Clear();
            stringBuilder.Append("PieceSpawnSettings ( boardPieceId: ").Append(boardPieceId);
            stringBuilder.Append(", photonId: ").Append(networkID);
            stringBuilder.Append(", pos ").Append(pos);
            return stringBuilder.ToString();
        }
    }
}
