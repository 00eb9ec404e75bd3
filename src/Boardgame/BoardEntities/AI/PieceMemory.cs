/*
 * Stores one AI piece's memory: whether it is awake or can track the player by smell, plus slots
 * for a patrol tile, guard post, alerted tile, chase target, leader, associated pieces and a few
 * counters. Every setter passes through its slot's TrySet, which returns true only when the stored
 * value really changes, and only then raises needsSync, which stays raised until ClearNeedsSync.
 * Slots that expire are checked against currentRound, which only UpdateMemoryBeforeNewAction and
 * ReadFrom assign, so validity always reflects the last round handed in. SerializeTo writes the
 * two flags, the round, a bitmask of touched slots and then just those slots; ReadFrom must
 * consume them in the same order.
 */
using Boardgame.Board;
using Boardgame.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace Boardgame.BoardEntities.AI {
    public class PieceMemory : IGameStateSerializable {
        /// <summary>
        /// Used as the expiry round for the leader, so the check currentRound &lt; expiresAtRound
        /// holds for every round below int.MaxValue.
        /// </summary>
        private const int FOREVER = int.MaxValue;

        /// <summary>
        /// One bit per slot; SerializeTo writes the mask as an int and ReadFrom interprets it with
        /// these same values, so each value must stay a distinct power of two and match on both
        /// sides.
        /// </summary>
        [System.Flags]
        enum SerializableBitmask {
            Patrol = 1,
            Guard = 2,
            Alert = 4,
            Chase = 8,
            Leader = 16,
            BossPattern = 32,
            AssociatedPieces = 64,
            ActionPointsConsumedOutOfTurn = 128,
            DamageDuringRound = 256,
        }

        /// <summary>
        /// A piece id with the round at which it stops counting; -1 in both fields means empty.
        /// </summary>
        class PieceAndCounter : IGameStateSerializable {
            public int pieceId { get; private set; } = -1;
            public int expiresAtRound { get; private set; } = -1;
            public bool touched { get; private set; } = false;

            /// <summary>
            /// Returns false without touching anything when both values already match, so callers
            /// raise needsSync only on a real change.
            /// </summary>
            public bool TrySet(int pieceId, int expiresAtRound) {
                if (pieceId == this.pieceId && expiresAtRound == this.expiresAtRound)
                    return false;

                this.touched = true;
                this.pieceId = pieceId;
                this.expiresAtRound = expiresAtRound;
                return true;
            }
            /// <summary>
            /// On a slot that was never set the defaults are already -1, so this returns false and
            /// touched stays false.
            /// </summary>
            public bool TryClear() {
                return TrySet(-1, -1);
            }

            /// <summary>
            /// Ids of zero or below never count as valid. Example: set at round 5 with expiry 8,
            /// this is true for rounds 5, 6 and 7 and false from round 8.
            /// </summary>
            public bool IsValid(int currentRound) {
                return touched && pieceId > 0 && currentRound < expiresAtRound;
            }

            public void SerializeTo(GameStateBinaryWriter writer) {
                writer.Write(pieceId);
                writer.Write(expiresAtRound);
            }
            /// <summary>
            /// Goes through TrySet, so reading values equal to the current ones (for example -1, -1
            /// into a fresh slot) leaves touched false.
            /// </summary>
            public void ReadFrom(BinaryReader reader) {
                int pieceId = reader.ReadInt32();
                int expiresAtRound = reader.ReadInt32();
                TrySet(pieceId, expiresAtRound);
            }

            public string Debug(string title) {
                return $"{title}: piece: {pieceId}, expires: {expiresAtRound}\n";
            }
        }

        /// <summary>
        /// Holds things such as piece ids. These can also be used to point to a across "turns".
        /// For example, associated pieces can be two pieces that are logically connected to each other
        /// and should always stay close to each other.
        /// </summary>
        class PiecesHolder : IGameStateSerializable {
            /// <summary>
            /// Keeps the caller's array itself, not a copy, so later changes to that array show up
            /// here.
            /// </summary>
            public int[] pieceIds { get; private set; } = Array.Empty<int>();
            public bool touched { get; private set; } = false;

            /// <summary>
            /// Compares element by element; an equal sequence returns false and leaves touched
            /// unchanged, so setting an empty array on a fresh holder does not mark it touched.
            /// </summary>
            public bool TrySet(int[] pieceIds) {
                bool SequenceEqual(int[] left, int[] right) {
                    if (left.Length != right.Length)
                        return false;
                    for (int i = 0; i < left.Length; i++) {
                        if (left[i] != right[i]) {
                            return false;
                        }
                    }
                    return true;
                }

                if (pieceIds == null)
                    throw new System.ArgumentNullException(nameof(pieceIds));

                if (SequenceEqual(pieceIds, this.pieceIds))
                    return false;
                touched = true;
                this.pieceIds = pieceIds;
                return true;
            }

            /// <summary>
            /// Only checks touched, so a holder set to an empty array after holding ids still
            /// counts as valid.
            /// </summary>
            public bool IsValid() {
                return touched;
            }

            /// <summary>
            /// Length-prefixed: the count first, then each id, which ReadFrom uses to size its
            /// array.
            /// </summary>
            public void SerializeTo(GameStateBinaryWriter writer) {
                writer.Write(pieceIds.Length);
                foreach (var id in pieceIds) {
                    writer.Write(id);
                }
            }
            public void ReadFrom(BinaryReader reader) {
                var pieceIds = new int[reader.ReadInt32()];
                for (int i = 0; i < pieceIds.Length; i++) {
                    pieceIds[i] = reader.ReadInt32();
                }
                TrySet(pieceIds);
            }

            public string Debug(string title) {
                return $"{title}: pieces: {string.Join(", ", pieceIds)}\n";
            }
        }

        class TileAndCounter : IGameStateSerializable {
            public IntPoint2D tile { get; private set; } = IntPoint2D.Invalid;
            public int expiresAtRound { get; private set; } = -1;
            public bool touched { get; private set; } = false;

            /// <summary>
            /// Same change test as PieceAndCounter.TrySet, using tile equality instead of id
            /// equality.
            /// </summary>
            public bool TrySet(IntPoint2D tile, int expiresAtRound) {
                if (tile.Equals(this.tile) && expiresAtRound == this.expiresAtRound)
                    return false;

                this.touched = true;
                this.tile = tile;
                this.expiresAtRound = expiresAtRound;
                return true;
            }
            public bool TryClear() {
                return TrySet(IntPoint2D.Invalid, -1);
            }

            /// <summary>
            /// Needs a touched slot, a valid tile and an expiry round still ahead of currentRound.
            /// </summary>
            public bool IsValid(int currentRound) {
                return touched && tile.IsValid && currentRound < expiresAtRound;
            }

            public void SerializeTo(GameStateBinaryWriter writer) {
                writer.Write(tile.x);
                writer.Write(tile.y);
                writer.Write(expiresAtRound);
            }
            public void ReadFrom(BinaryReader reader) {
                // C# evaluates arguments left to right, so x is read before y, matching the order
                // SerializeTo writes them.
                IntPoint2D tile = new IntPoint2D(reader.ReadInt32(), reader.ReadInt32());
                int expiresAtRound = reader.ReadInt32();
                TrySet(tile, expiresAtRound);
            }

            public string Debug(string title) {
                return $"{title}: tile: {tile}, expires: {expiresAtRound}\n";
            }
        }

        /// <summary>
        /// Holds things such as action points used outside of the turn.
        /// </summary>
        class IntDataHolder : IGameStateSerializable {
            /// <summary>
            /// Starts at 0, so setting 0 on a fresh holder returns false and the holder stays
            /// untouched.
            /// </summary>
            public int data { get; private set; }
            public bool touched { get; private set; }

            public bool TrySet(int newData) {
                if (data == newData) {
                    return false;
                }
                data = newData;
                touched = true;
                return true;
            }

            public void SerializeTo(GameStateBinaryWriter writer) {
                writer.Write(data);
            }
            public void ReadFrom(BinaryReader reader) {
                var data = reader.ReadInt32();
                TrySet(data);
            }

            public string Debug(string title) {
                return $"{title}: data: {data}\n";
            }
        }

        class FloatDataHolder : IGameStateSerializable {
            public float data { get; private set; }
            public bool touched { get; private set; }

            /// <summary>
            /// Uses exact float equality to decide whether anything changed.
            /// </summary>
            public bool TrySet(float newData) {
                if (data == newData)
                    return false;

                data = newData;
                touched = true;
                return true;
            }

            public void SerializeTo(GameStateBinaryWriter writer) {
                writer.Write(data);
            }
            public void ReadFrom(BinaryReader reader) {
                var data = reader.ReadSingle();
                TrySet(data);
            }

            public string Debug(string title) {
                return $"{title}: data: {data}\n";
            }
        }

        /// <summary>
        /// Fixed at 3 for every piece; nothing here uses it.
        /// </summary>
        public int guardPostRadius => 3;
        
        /// <summary>
        /// Enemy has been notified of the player
        /// </summary>
        public bool isAwake { get; private set; }
        /// <summary>
        /// Enemy can smell the player and knows the player is in the close vicinity
        /// </summary>
        public bool hasBloodhoundEnabled { get; private set; }
        /// <summary>
        /// Changed only through IncrementTimesAttacked; it does not raise needsSync and is not part
        /// of SerializeTo or ReadFrom.
        /// </summary>
        public int timesAttacked = 0;

        public bool NeedsSync => needsSync;
        
        /// <summary>
        /// The position (or next tile before AP is zero) of the target tile (patrol target).
        /// This is basically the tile that the agent wants to move towards.
        /// </summary>
        public bool HasValidPatrolTargetTile => patrolTarget.IsValid(currentRound);
        public IntPoint2D PatrolTargetTile => patrolTarget.tile;

        /// <summary>
        /// If set, this piece is loyal to the leader.
        /// This is almost like associated pieces, but different enough to warrant its own case.
        /// Ex. If the leader can't see the player, if the leader is dead, they'll just keep the last seen position.
        /// </summary>
        public bool HasLeader => leader.IsValid(currentRound);
        public int LeaderPieceId => leader.pieceId;

        /// <summary>
        /// When this piece wants to chase a piece
        /// </summary>
        public bool IsChasing => chasingPiece.IsValid(currentRound);
        public int ChasingPiece => chasingPiece.pieceId;
        public int BossAttackPattern => bossAttackPattern.data;

        public bool CouldSeePlayerAtStartOfTurn => unsyncedCouldSeePlayerAtStartOfTurn;
        
        /// <summary>
        /// When this piece wants to investigate a position
        /// </summary>
        public bool HasAlertedPosition => alertedPosition.IsValid(currentRound);
        public IntPoint2D AlertedPosition => alertedPosition.tile;

        /// <summary>
        /// Ignores the expiry field, because guardPost uses that field as a counter rather than as
        /// a round.
        /// </summary>
        public bool HasGuardPost => guardPost.touched ? guardPost.tile.IsValid : false;
        public IntPoint2D GuardPostTile => guardPost.tile;
        /// <summary>
        /// The guard post's expiresAtRound field, used as a counter by IncreaseGuardpostCounter and
        /// ClearGuardpostCounter.
        /// </summary>
        public int GuardPostCounter => guardPost.expiresAtRound;

        public bool HasAssociatedPieces => associatedPieces.IsValid();
        /// <summary>
        /// True only when exactly one id is stored.
        /// </summary>
        public bool HasAssociatedPiece => associatedPieces.IsValid() && associatedPieces.pieceIds.Length == 1;
        public int[] AssociatedPieces => associatedPieces.pieceIds;
        /// <summary>
        /// Reads the first id whether or not the holder was touched, and returns -1 when the array
        /// is empty.
        /// </summary>
        public int AssociatedPiece => associatedPieces.pieceIds.Length != 0 ? associatedPieces.pieceIds[0] : -1;
        public int ActionPointsConsumedOutOfTurn => actionPointsConsumedOutOfTurn.data;
        public int DamageReceivedDuringRound => damageReceivedDuringRound.data;

        #region "Patrol Target"
        /// <summary>
        /// Each slot below is mapped to one bit of SerializableBitmask in SerializeTo and ReadFrom.
        /// </summary>
        readonly TileAndCounter patrolTarget = new TileAndCounter();
        readonly TileAndCounter guardPost = new TileAndCounter();
        readonly TileAndCounter alertedPosition = new TileAndCounter();
        readonly PieceAndCounter chasingPiece = new PieceAndCounter();
        readonly PieceAndCounter leader = new PieceAndCounter();
        readonly PiecesHolder associatedPieces = new PiecesHolder();

        /// <summary>
        /// Things that don't fit anywhere else
        /// </summary>
        readonly IntDataHolder bossAttackPattern = new IntDataHolder();
        /// <summary>
        /// Used to calculate how much APs should be given on the next turn to make the given agent act as close to how it's supposed to behave as possible
        /// </summary>
        readonly IntDataHolder actionPointsConsumedOutOfTurn = new IntDataHolder();

        readonly IntDataHolder damageReceivedDuringRound = new IntDataHolder();
        #endregion

        /// <summary>
        /// Recomputed by UpdateMemoryBeforeNewAction; it is not written by SerializeTo and changing
        /// it does not raise needsSync.
        /// </summary>
        private bool unsyncedCouldSeePlayerAtStartOfTurn;

        private bool needsSync;
        /// <summary>
        /// Round used by every IsValid check and as the base for the relative expiries in
        /// SetChaseTarget and AlertPlayerPosition.
        /// </summary>
        private int currentRound;

        public void ClearNeedsSync() {
            needsSync = false;
        }

        public void IncrementTimesAttacked() {
            timesAttacked++;
        }

        /// <summary>
        /// Returns early when already awake so needsSync is raised only on the actual transition.
        /// </summary>
        public void WakeUp() {
            if (isAwake)
                return;

            needsSync = true;
            isAwake = true;
        }
        public void EnableBloodhound() {
            if (hasBloodhoundEnabled)
                return;
            
            needsSync = true;
            hasBloodhoundEnabled = true;
        }
        /// <summary>
        /// Each call raises needsSync only if its own flag changes.
        /// </summary>
        public void EnableBloodhoundAndWakeUp() {
            EnableBloodhound();
            WakeUp();
        }

        public void SetPatrolTargetTile(IntPoint2D tile, int validUntilRound) {
            if (patrolTarget.TrySet(tile, validUntilRound)) {
                needsSync = true;
            }
        }
        public void ClearPatrolTargetTile() {
            if (patrolTarget.TryClear()) {
                needsSync = true;
            }
        }

        public void SetGuardpost(IntPoint2D tile, int counter) {
            if (guardPost.TrySet(tile, counter)) {
                needsSync = true;
            }
        }
        /// <summary>
        /// A negative counter restarts from 0 before the increment: -1 becomes 1, 2 becomes 3; the
        /// tile is kept.
        /// </summary>
        public void IncreaseGuardpostCounter() {
            var counter = guardPost.expiresAtRound < 0 ? 0 : guardPost.expiresAtRound;
            counter++;
            if (guardPost.TrySet(guardPost.tile, counter)) {
                needsSync = true;
            }
        }
        /// <summary>
        /// Keeps the tile and resets the counter to -1, so HasGuardPost stays true.
        /// </summary>
        public void ClearGuardpostCounter() {
            if (guardPost.TrySet(guardPost.tile, -1)) {
                needsSync = true;
            }
        }
        public void ClearGuardpost() {
            if (guardPost.TryClear()) {
                needsSync = true;
            }
        }

        /// <summary>
        /// Expiry is relative to currentRound: at round 10 with the default 3 the chase stays valid
        /// for rounds 10 to 12.
        /// </summary>
        public void SetChaseTarget(int pieceId, int numRounds = 3) {
            if (chasingPiece.TrySet(pieceId, currentRound + numRounds)) {
                needsSync = true;
            }
        }
        public void ClearChaseTarget() {
            if (chasingPiece.TryClear()) {
                needsSync = true;
            }
        }

        /// <summary>
        /// Expires at currentRound + 1, so the alert is valid only until the round advances past
        /// the one set by UpdateMemoryBeforeNewAction.
        /// </summary>
        public void AlertPlayerPosition(IntPoint2D position) {
            WakeUp();
            if (alertedPosition.TrySet(position, currentRound + 1)) {
                needsSync = true;
            }
        }
        /// <summary>
        /// Uses FOREVER as the expiry, so the leader only stops counting through ClearLeader or an
        /// id of zero or below.
        /// </summary>
        public void SetLeader(int pieceId) {
            if (leader.TrySet(pieceId, FOREVER)) {
                needsSync = true;
            }
        }
        public void ClearLeader() {
            if (leader.TryClear()) {
                needsSync = true;
            }
        }

        public void SetBossAttackPattern(int data) {
            if (bossAttackPattern.TrySet(data)) {
                needsSync = true;
            }
        }

        /// <summary>
        /// Stops at the first id the controller cannot find and returns false with the array
        /// already allocated and only partly filled.
        /// </summary>
        public bool TryGetAssociatedPieces(PieceAndTurnController pieceAndTurnController, out Piece[] pieces) {
            pieces = null;
            if (!HasAssociatedPieces)
                return false;

            pieces = new Piece[AssociatedPieces.Length];
            for (int i = 0; i < pieces.Length; i++) {
                if (!pieceAndTurnController.TryGetPiece(AssociatedPieces[i], out pieces[i], PieceAndTurnController.SearchPiece.All))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Returns false without clearing the list when there are no associated pieces; when a
        /// lookup fails it returns false with the pieces found so far already in the list.
        /// </summary>
        public bool TryGetAssociatedPieces(PieceAndTurnController pieceAndTurnController, List<Piece> pieces) {
            if (!HasAssociatedPieces)
                return false;

            pieces.Clear();
            foreach (var pieceId in AssociatedPieces) {
                if (!pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.All))
                    return false;
                pieces.Add(piece);
            }
            return true;
        }
        /// <summary>
        /// Unlike the Try versions, skips ids that cannot be found and keeps the rest.
        /// </summary>
        public void GetExistingAssociatedPieces(PieceAndTurnController pieceAndTurnController, List<Piece> pieces) {
            if (!HasAssociatedPieces)
                return;

            pieces.Clear();
            foreach (var pieceId in AssociatedPieces) {
                if (pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.All))
                    pieces.Add(piece);
            }
        }
        /// <summary>
        /// Looks up a piece only when exactly one id is stored; otherwise piece stays null and the
        /// result is false.
        /// </summary>
        public bool TryGetAssociatedPiece(PieceAndTurnController pieceAndTurnController, out Piece piece) {
            piece = null;
            return HasAssociatedPiece ? pieceAndTurnController.TryGetPiece(AssociatedPiece, out piece, PieceAndTurnController.SearchPiece.All) : false;
        }
        public void SetAssociatedPieces(int[] data) {
            if (associatedPieces.TrySet(data)) {
                needsSync = true;
            }
        }

        public void SetActionPointsConsumedOutOfTurn(int value) {
            if (actionPointsConsumedOutOfTurn.TrySet(value)) {
                needsSync = true;
            }
        }

        /// <summary>
        /// Adds onto the stored total; adding 0 changes nothing and raises no sync.
        /// </summary>
        public void AddDamageReceivedDuringRound(int value) {
            if (damageReceivedDuringRound.TrySet(damageReceivedDuringRound.data + value)) {
                needsSync = true;
            }
        }
        public void ClearDamageReceivedDuringRound() {
            if (damageReceivedDuringRound.TrySet(0)) {
                needsSync = true;
            }
        }

        /// <summary>
        /// Meant to run before each planned action so the expiring slots are judged against the
        /// round passed in.
        /// </summary>
        public void UpdateMemoryBeforeNewAction(Boardgame.Board.BoardQuery boardQuery, BoardModel boardModel, int currentRound) {
            // Assigned first so every IsValid call from here on uses the new round.
            this.currentRound = currentRound;
            if (!isAwake && boardQuery.IsVisibleInFowIgnoreDarkness()) {
                WakeUp();
            }
            // Checks whether the player is visible from the piece's min grid tile; once set the
            // flag is never cleared here.
            if (!hasBloodhoundEnabled && boardModel.IsPlayerVisibleFromTile(boardQuery.piece.gridPos.min)) {
                EnableBloodhound();
            }

            boardQuery.piece.effectSink.TryGetStat(Stats.Type.ActionPoints, out var ap, -1);
            var maxAP = boardQuery.piece.ActionPointsPerTurn;
            // The player check runs only while current action points equal the per-turn maximum,
            // so the value saved is the one from before the piece spends any points this turn.
            if(ap == maxAP) {
                var visionRange = boardQuery.piece.GetVisionRange();
                // Searches only the turn queue for a player piece with a non-negative view
                // distance below the vision range.
                var playerPiecesInView = boardQuery.pieceAndTurnController.FindFirstPiece((piece) => {
                    if (piece.IsPlayer()) {
                        var distToPlayer = boardQuery.GetViewDistance(piece.gridPos.min);
                        if (distToPlayer > -1 && distToPlayer < visionRange) {
                            return true;
                        }
                    }
                    return false;
                }, PieceAndTurnController.SearchPiece.TurnQueue);
                unsyncedCouldSeePlayerAtStartOfTurn = playerPiecesInView != null;
            }
        }

        public override string ToString() {
            return DebugMemory();
        }

        /// <summary>
        /// Lists only slots that currently count: expiring slots by IsValid, the guard post by its
        /// tile alone, and the two counters only when above zero.
        /// </summary>
        public string DebugMemory() {
            string debug = $"isAwake: {isAwake}\n";
            debug += $"hasBloodhoundEnabled: {hasBloodhoundEnabled}\n";

            int currentRound = this.currentRound;

            if (patrolTarget.IsValid(currentRound)) {
                debug += patrolTarget.Debug("PatrolTarget");
            }
            if (guardPost.tile.IsValid) {
                debug += guardPost.Debug("GuardPost");
            }
            if (chasingPiece.IsValid(currentRound)) {
                debug += chasingPiece.Debug("ChasingPiece");
            }
            if (alertedPosition.IsValid(currentRound)) {
                debug += alertedPosition.Debug("AlertedPosition");
            }
            if (leader.IsValid(currentRound)) {
                debug += leader.Debug("Leader");
            }
            if (associatedPieces.IsValid()) {
                debug += associatedPieces.Debug("AssociatedPieces");
            }
            if (ActionPointsConsumedOutOfTurn > 0) {
                debug += actionPointsConsumedOutOfTurn.Debug("ActionPointsConsumedOutOfTurn");
            }
            if (DamageReceivedDuringRound > 0) {
                debug += damageReceivedDuringRound.Debug("DamageDuringRound");
            }

            // Appended without a trailing newline, so it is always the last line.
            debug += "Could see player at start of turn (unsynced): " + unsyncedCouldSeePlayerAtStartOfTurn;

            return debug;
        }

        /// <summary>
        /// Layout: isAwake, hasBloodhoundEnabled, currentRound, the int mask, then each flagged
        /// slot in bit order.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer) {
            writer.Write(isAwake);
            writer.Write(hasBloodhoundEnabled);
            writer.Write(currentRound);

            // Only touched slots get a bit, so slots never changed since creation take no space.
            SerializableBitmask mask = 0;
            mask |= patrolTarget.touched ? SerializableBitmask.Patrol : 0;
            mask |= guardPost.touched ? SerializableBitmask.Guard : 0;
            mask |= alertedPosition.touched ? SerializableBitmask.Alert : 0;
            mask |= chasingPiece.touched ? SerializableBitmask.Chase : 0;
            mask |= leader.touched ? SerializableBitmask.Leader : 0;
            mask |= bossAttackPattern.touched ? SerializableBitmask.BossPattern : 0;
            mask |= associatedPieces.touched ? SerializableBitmask.AssociatedPieces : 0;
            mask |= actionPointsConsumedOutOfTurn.touched ? SerializableBitmask.ActionPointsConsumedOutOfTurn : 0;
            mask |= damageReceivedDuringRound.touched ? SerializableBitmask.DamageDuringRound : 0;

            writer.Write((int)mask);
            if (mask.HasFlag(SerializableBitmask.Patrol))
                writer.Serialize(patrolTarget);
            if (mask.HasFlag(SerializableBitmask.Guard))
                writer.Serialize(guardPost);
            if (mask.HasFlag(SerializableBitmask.Alert))
                writer.Serialize(alertedPosition);
            if (mask.HasFlag(SerializableBitmask.Chase))
                writer.Serialize(chasingPiece);
            if (mask.HasFlag(SerializableBitmask.Leader))
                writer.Serialize(leader);
            if (mask.HasFlag(SerializableBitmask.BossPattern))
                writer.Serialize(bossAttackPattern);
            if (mask.HasFlag(SerializableBitmask.AssociatedPieces))
                writer.Serialize(associatedPieces);
            if (mask.HasFlag(SerializableBitmask.ActionPointsConsumedOutOfTurn))
                writer.Serialize(actionPointsConsumedOutOfTurn);
            if (mask.HasFlag(SerializableBitmask.DamageDuringRound))
                writer.Serialize(damageReceivedDuringRound);
        }

        public void ReadFrom(BinaryReader reader) {
            isAwake = reader.ReadBoolean();
            hasBloodhoundEnabled = reader.ReadBoolean();
            currentRound = reader.ReadInt32();
            // Slots whose bit is clear are left as they are in this object, not reset.
            SerializableBitmask mask = (SerializableBitmask)reader.ReadInt32();

            if (mask.HasFlag(SerializableBitmask.Patrol))
                patrolTarget.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.Guard))
                guardPost.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.Alert))
                alertedPosition.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.Chase))
                chasingPiece.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.Leader))
                leader.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.BossPattern))
                bossAttackPattern.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.AssociatedPieces))
                associatedPieces.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.ActionPointsConsumedOutOfTurn))
                actionPointsConsumedOutOfTurn.ReadFrom(reader);
            if (mask.HasFlag(SerializableBitmask.DamageDuringRound))
                damageReceivedDuringRound.ReadFrom(reader);
        }

        /// <summary>
        /// Copies only the associated pieces, and the array is shared with the other memory rather
        /// than copied.
        /// </summary>
        public void TransferDataFromPiece(PieceMemory memory) {
            if (memory.HasAssociatedPieces) {
                SetAssociatedPieces(memory.AssociatedPieces);
            }
        }
    }
}
