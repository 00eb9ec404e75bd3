/*
 * Routes each handled game event through the achievements, deciding which ones listen, run their
 * handler, become locked or unlocked, and when their progress is wiped. The constructor builds a
 * fixed map from each event type to the achievements that event starts. OnEventHandled then runs
 * four steps in order: add triggered, obtainable achievements to the listener set; call each
 * listener's handler and remove finished or locked ones; drop leftover listeners on EndGame; and
 * unlock achievements whose release event arrived. The listener set, the lock map and the
 * AchievementState are the mutable state, saved and restored as a plain snapshot or a binary
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;

namespace Boardgame.Achievements
{
    public class DemeoAchievements
    {
        private const string LogCategory = "DemeoAchievements";
        
        private readonly AchievementController achievementController;
        private readonly AchievementContext achievementContext;

        /// <summary>
        /// Built once by SetupTriggers and never serialized; it maps an event type to the
        /// achievements that event should start listening. An achievement with several trigger
        /// types appears in several lists.
        /// </summary>
        private readonly Dictionary<SerializableEvent.Type, List<Achievement>> serializableEventToAchievementTriggerMap = new ();
        
        /// <summary>
        /// Active listeners keyed by id, so each achievement is handled at most once per event.
        /// ApplyBackwardsCompatibleState reassigns this field, so it is not readonly.
        /// </summary>
        private Dictionary<AchievementId, Achievement> achievementsListeningToEvents = new ();
        /// <summary>
        /// Locked achievements, grouped by the event type that makes them obtainable again.
        /// </summary>
        private Dictionary<SerializableEvent.Type, List<Achievement>> obtainabilityScopeEventToAchievementMap = new ();
        
        /// <summary>
        /// Collects removals during B_HandleAchievements and applies them after its loop, because
        /// removing from achievementsListeningToEvents while enumerating its Values would throw
        /// InvalidOperationException.
        /// </summary>
        private readonly List<Achievement> achievementsToStopListening = new();

        private readonly AchievementState achievementState = new AchievementState();
        
        public DemeoAchievements(AchievementController achievementController,
            PieceAndTurnController pieceAndTurnController,
            LevelManager levelManager,
            GameStateMachine gameStateMachine,
            BoardModel boardModel)
        {
            this.achievementController = achievementController;
            // One context is created here and passed to every handler call.
            achievementContext = new AchievementContext(achievementController, pieceAndTurnController, levelManager,
                gameStateMachine, boardModel);

            SetupAchievements();
        }
        
        private void SetupAchievements()
        {
            foreach (var achievement in achievementController.GetAllAchievements().Values)
            {
                SetupTriggers(achievement);
            }
        }

        /// <summary>
        /// Step A runs before step B, so an achievement started by an event also handles that same
        /// event. Unlocking runs last, so if B locks an achievement whose release event is the
        /// current event, it is unlocked again within this same call.
        /// </summary>
        public void OnEventHandled(SerializableEvent serializableEvent)
        {
            if (serializableEvent == null)
            {
                return;
            }
            
            // SerializableEvent events can trigger 2 ways:
            // 1. To check if an achievement should be evaluated to make sure we can catch state changes
            //    from events we are not listening to in the actual achievements - the achievement group
            // 2. A second way to trigger events is to catch specific events and notify the achievement
            //    that this event has happened.

            AchievementLog.Log(LogCategory, $"Handling SerializableEvent {serializableEvent.type}");
            A_HandleSetupTriggers(serializableEvent);
            B_HandleAchievements(serializableEvent);
            HandleEndGameEvent(serializableEvent);
            HandleObtainabilityScopeEvent(serializableEvent);
        }
        
        /// <summary>
        /// Only achievements whose triggers include this event type are considered. Those already
        /// listening are skipped, and locked ones are not added, so they must wait for a trigger
        /// that arrives after they are unlocked.
        /// </summary>
        private void A_HandleSetupTriggers(SerializableEvent serializableEvent)
        {
            //Each achievement should keep listening until the achievement is completed
            if (serializableEventToAchievementTriggerMap.ContainsKey(serializableEvent.type))
            {
                var achievements = serializableEventToAchievementTriggerMap[serializableEvent.type];
                foreach (var achievement in achievements)
                {
                    if (!achievementsListeningToEvents.ContainsKey(achievement.Definition.AchievementId))
                    {
                        if (achievementState.IsObtainable(achievement))
                        {
                            achievementsListeningToEvents.Add(achievement.Definition.AchievementId, achievement);
                            AchievementLog.Log(LogCategory, $"Added achievement {achievement.Definition} to listeners");    
                        }
                        else
                        {
                            AchievementLog.Log(LogCategory,
                                $"Achievement {achievement.Definition} not added to listeners as it is currently unobtainable {achievementState.IsObtainable(achievement)} {achievement.obtainabilityLockScope}");
                        }
                    }
                    else
                    {
                        AchievementLog.Log(LogCategory, $"Achievement {achievement.Definition} not added to listeners as it is already added");
                    }
                }
            }
        }
        
        /// <summary>
        /// For each listener, runs its handler for this event type if it has one, otherwise treats
        /// the result as Continue, and then decides whether it stops listening. The lock is checked
        /// before the handler result, so a locked achievement is removed even if its handler asked
        /// to continue.
        /// </summary>
        private void B_HandleAchievements(SerializableEvent serializableEvent)
        {
            foreach (var achievement in achievementsListeningToEvents.Values)
            {
                var result = HandlerAction.Continue;

                if (achievement.serializableEventHandler.ContainsKey(serializableEvent.type))
                {
                    result = achievement.serializableEventHandler[serializableEvent.type]
                        .Invoke(new Achievement.SerializableEventHandlerParameters(achievementContext, achievement, serializableEvent, achievementState));
                }
                
                // Only achievements with a lock scope can be parked here. The scope must have an
                // entry in AchievementScope.scopeToSerializableEventType, or the indexer throws
                // KeyNotFoundException.
                if (achievement.obtainabilityLockScope.HasValue && !achievementState.IsObtainable(achievement))
                {
                    var added = obtainabilityScopeEventToAchievementMap.TryAdd(
                        AchievementScope.scopeToSerializableEventType[achievement.obtainabilityLockScope.Value],
                        new List<Achievement> { achievement });

                    // Whether TryAdd created a new list or it is appended to, the locked
                    // achievement stops listening.
                    if (!added)
                    {
                        obtainabilityScopeEventToAchievementMap[AchievementScope.scopeToSerializableEventType[achievement.obtainabilityLockScope.Value]]
                            .Add(achievement);
                    }

                    AchievementLog.Log(LogCategory, $"Achievement {achievement.Definition} has become unobtainable until {achievement.obtainabilityLockScope.Value}");
                    achievementsToStopListening.Add(achievement);
                    // Skips the checks below, so the lock alone decides this achievement's
                    // removal.
                    continue;
                }
                
                if (result == HandlerAction.StopListening)
                {
                    achievementsToStopListening.Add(achievement);
                    AchievementLog.Log(LogCategory,
                        $"Remove achievement {achievement.Definition} from listeners due condition failure ({result}) or to breaker event");
                }
                else if (achievement.scope == AchievementScope.Scope.Event)
                {
                    achievementsToStopListening.Add(achievement);
                    AchievementLog.Log(LogCategory,
                        $"Remove achievement {achievement.Definition} from listeners due to event scope");
                }
                else if (AchievementScope.scopeToSerializableEventType.ContainsKey(achievement.scope)
                         && serializableEvent.type == AchievementScope.scopeToSerializableEventType[achievement.scope])
                {
                    achievementsToStopListening.Add(achievement);
                    AchievementLog.Log(LogCategory,
                        $"Remove achievement {achievement.Definition} from listeners due to {achievement.scope} scope (event {serializableEvent.type})");
                }
            }

            // Removed achievements lose all their key/value progress, so a later trigger starts
            // them from defaults; ClearState leaves the unobtainable flag as it is.
            foreach (var achievement in achievementsToStopListening)
            {
                achievementsListeningToEvents.Remove(achievement.Definition.AchievementId);
                achievementState.ClearState(achievement);
            }
            achievementsToStopListening.Clear();
        }

        /// <summary>
        /// Any listener still present after step B on EndGame is logged as an error and dropped,
        /// without its key/value state being cleared.
        /// </summary>
        private void HandleEndGameEvent(SerializableEvent serializableEvent)
        {
            if (serializableEvent.type == SerializableEvent.Type.EndGame && achievementsListeningToEvents.Count > 0)
            {
                AchievementLog.LogError(LogCategory, $"There are {achievementsListeningToEvents.Count} achievements still in listeners at EndGame event when they should be removed earlier");
                foreach (var achievement in achievementsListeningToEvents.Values)
                {
                    AchievementLog.LogError(LogCategory, $"Achievement {achievement.Definition} still in listeners at EndGame event");
                }
                
                achievementsListeningToEvents.Clear();
            }
        }
        
        /// <summary>
        /// Marks every achievement queued under this event type as obtainable, so
        /// A_HandleSetupTriggers can add it again on its next trigger event.
        /// </summary>
        private void HandleObtainabilityScopeEvent(SerializableEvent serializableEvent)
        {
            if (obtainabilityScopeEventToAchievementMap.ContainsKey(serializableEvent.type))
            {
                foreach (var unobtainableAchievement in obtainabilityScopeEventToAchievementMap[serializableEvent.type])
                {
                    AchievementLog.Log(LogCategory, $"Achievement {unobtainableAchievement.Definition} is obtainable again ({serializableEvent.type})");
                    achievementState.SetObtainable(unobtainableAchievement, true);
                }

                // The unlocked achievements leave the list, so a later lock queues them once, and
                // the emptied key is removed.
                obtainabilityScopeEventToAchievementMap[serializableEvent.type].Clear();
                if (obtainabilityScopeEventToAchievementMap[serializableEvent.type].Count == 0)
                {
                    obtainabilityScopeEventToAchievementMap.Remove(serializableEvent.type);
                    AchievementLog.Log(LogCategory, $"Remove key {serializableEvent.type} from {nameof(obtainabilityScopeEventToAchievementMap)}");
                }
            }
        }
        
        /// <summary>
        /// A null trigger array means this map never starts the achievement listening. TryAdd
        /// creates the list for the first achievement of a type, and later achievements are
        /// appended to it.
        /// </summary>
        private void SetupTriggers(Achievement achievement)
        {
            if (achievement.triggerSerializableEvents != null)
            {
                foreach (var SetupTrigger in achievement.triggerSerializableEvents)
                {
                    AchievementLog.Log(LogCategory, $"Adding achievement {achievement.Definition} to new {SetupTrigger} triggers");
                    var added = serializableEventToAchievementTriggerMap.TryAdd(
                        SetupTrigger,
                        new List<Achievement> { achievement });

                    if (!added)
                    {
                        serializableEventToAchievementTriggerMap[SetupTrigger].Add(achievement);
                        AchievementLog.Log(LogCategory, $"Adding achievement {achievement.Definition} to existing {SetupTrigger} triggers");
                    }
                }
            }
        }

        /// <summary>
        /// Stores achievements by int id only; the trigger map is left out because the constructor
        /// rebuilds it from the controller.
        /// </summary>
        public BackwardsCompatibleDemeoAchievements GetBackwardsCompatibleState()
        {
            return new BackwardsCompatibleDemeoAchievements
            {
                achievementsListeningToEvents = achievementsListeningToEvents.Keys.Select(id => id.Value).ToArray(),
                obtainabilityScopeMap = obtainabilityScopeEventToAchievementMap.Select(entry =>
                        new BackwardsCompatibleDemeoAchievements.ObtainabilityScopeList
                        {
                            serializableEventType = entry.Key,
                            achievements = entry.Value.Select(achievement => achievement.Definition.AchievementId.Value).ToArray()
                        })
                    .ToArray(),
                achievementState = achievementState.GetBackwardsCompatibleState()
            };
        }

        /// <summary>
        /// Replaces the listener set and the lock map with new collections, resolving each id
        /// through the controller. ToDictionary throws ArgumentException if an id or event type
        /// repeats.
        /// </summary>
        public void ApplyBackwardsCompatibleState(BackwardsCompatibleDemeoAchievements state)
        {
            achievementsListeningToEvents = state.achievementsListeningToEvents
                .ToDictionary(achievementId => new AchievementId(achievementId), achievementId => achievementController.GetAchievementFromId(new AchievementId(achievementId)));
            obtainabilityScopeEventToAchievementMap = state.obtainabilityScopeMap.ToDictionary(
                entry => entry.serializableEventType,
                entry => entry.achievements
                    .Select(achievementId => achievementController.GetAchievementFromId(new AchievementId(achievementId)))
                    .ToList());
            achievementState.ApplyBackwardsCompatibleState(state.achievementState);
        }
        
        /// <summary>
        /// The stream holds listener ids, then the lock map, then the AchievementState block, in
        /// that order. Nothing marks the sections, so DeserializeFrom must read in exactly this
        /// order. Example: one listener and an empty lock map write int 1, the id, int 0, and then
        /// the state block.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter gameStateBinaryWriter)
        {
            SerializeAchievementsListeningToEvents(gameStateBinaryWriter);
            SerializeObtainabilityScopeEventToAchievementMap(gameStateBinaryWriter);
            SerializeAchievementState(gameStateBinaryWriter);
        }
        
        /// <summary>
        /// Layout: an int count followed by one int id per listener.
        /// </summary>
        private void SerializeAchievementsListeningToEvents(GameStateBinaryWriter gameStateBinaryWriter)
        {
            gameStateBinaryWriter.Write(achievementsListeningToEvents.Keys.Count);
            AchievementLog.Log(LogCategory, $"Serialized: achievementsListeningToEvents.Keys.Count = {achievementsListeningToEvents.Keys.Count}");
            foreach (var achievementsListeningToEvent in achievementsListeningToEvents.Keys)
            {
                gameStateBinaryWriter.Write(achievementsListeningToEvent.Value);
                AchievementLog.Log(LogCategory, $"Serialized: (int)achievementId = {achievementsListeningToEvent} = {achievementsListeningToEvent}");
            }
        }

        /// <summary>
        /// For each event type: the type as an int, the list length, then one int id per
        /// achievement.
        /// </summary>
        private void SerializeObtainabilityScopeEventToAchievementMap(GameStateBinaryWriter gameStateBinaryWriter)
        {
            gameStateBinaryWriter.Write(obtainabilityScopeEventToAchievementMap.Keys.Count);
            AchievementLog.Log(LogCategory, $"Serialized: obtainabilityScopeEventToAchievementMap.Keys.Count = {obtainabilityScopeEventToAchievementMap.Keys.Count}");
            foreach (var serializableEventType in obtainabilityScopeEventToAchievementMap.Keys)
            {
                gameStateBinaryWriter.Write((int)serializableEventType);
                AchievementLog.Log(LogCategory, $"Serialized: (int)serializableEventType = {serializableEventType} = {(int)serializableEventType}");

                var achievementsToSerialize = obtainabilityScopeEventToAchievementMap[serializableEventType];
                gameStateBinaryWriter.Write(achievementsToSerialize.Count);
                AchievementLog.Log(LogCategory, $"Serialized: achievementsToSerialize.Count = {achievementsToSerialize.Count}");
                foreach (var achievement in achievementsToSerialize)
                {
                    gameStateBinaryWriter.Write(achievement.Definition.AchievementId.Value);
                    AchievementLog.Log(LogCategory, $"Serialized: (int)achievement.Definition.AchievementId = {achievement.Definition}");
                }
            }
        }

        private void SerializeAchievementState(GameStateBinaryWriter gameStateBinaryWriter)
        {
            achievementState.SerializeTo(gameStateBinaryWriter);
        }
        
        /// <summary>
        /// Each part clears its target before reading, so the restored state fully replaces the
        /// current one.
        /// </summary>
        public void DeserializeFrom(BinaryReader binaryReader)
        {
            DeserializeAchievementsListeningToEvents(binaryReader);
            DeserializeObtainabilityScopeEventToAchievementMap(binaryReader);
            DeserializeAchievementState(binaryReader);
        }
        
        /// <summary>
        /// Dictionary.Add throws ArgumentException if the stream repeats an id.
        /// </summary>
        private void DeserializeAchievementsListeningToEvents(BinaryReader binaryReader)
        {
            achievementsListeningToEvents.Clear();
            AchievementLog.Log(LogCategory, "Cleared achievementsListeningToEvents");
            
            var numKeys = binaryReader.ReadInt32();
            AchievementLog.Log(LogCategory, $"Deserialized: {nameof(numKeys)} = {numKeys}");
            for (var i = 0; i < numKeys; i++)
            {
                var id = new AchievementId(binaryReader.ReadInt32());
                var achievement = achievementController.GetAchievementFromId(id);
                achievementsListeningToEvents.Add(id, achievement);
            }
        }
        
        private void DeserializeObtainabilityScopeEventToAchievementMap(BinaryReader binaryReader)
        {
            obtainabilityScopeEventToAchievementMap.Clear();
            AchievementLog.Log(LogCategory, "Cleared obtainabilityScopeEventToAchievementMap");
            
            var numKeys = binaryReader.ReadInt32();
            AchievementLog.Log(LogCategory, $"Deserialized: {nameof(numKeys)} = {numKeys}");
            for (var i = 0; i < numKeys; i++)
            {
                // Event types are stored as their int value, matching the cast used when
                // serializing; if a type repeats, Add throws.
                var serializableEventType = (SerializableEvent.Type)binaryReader.ReadInt32();
                obtainabilityScopeEventToAchievementMap.Add(serializableEventType, new List<Achievement>());
                AchievementLog.Log(LogCategory, $"Deserialized: {nameof(serializableEventType)} = {serializableEventType}");

                var numValues = binaryReader.ReadInt32();
                AchievementLog.Log(LogCategory, $"Deserialized: {nameof(numValues)} = {numValues}");
                for (var j = 0; j < numValues; j++)
                {
                    var achievement = achievementController.GetAchievementFromId(new AchievementId(binaryReader.ReadInt32()));
                    obtainabilityScopeEventToAchievementMap[serializableEventType].Add(achievement);
                    AchievementLog.Log(LogCategory, $"Deserialized: {nameof(achievement)} = {achievement.Definition}");
                }
            }
        }
        
        /// <summary>
        /// Reads the block written by AchievementState.SerializeTo, which comes last in the stream.
        /// </summary>
        private void DeserializeAchievementState(BinaryReader binaryReader)
        {
            achievementState.DeserializeFrom(binaryReader);
        }
    }
}
