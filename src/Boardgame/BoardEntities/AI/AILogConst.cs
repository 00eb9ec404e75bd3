/*
 * Holds the fixed text the AI writes to its log: complete status messages, and labels that are
 * joined to a value such as a tile, piece, ability or count.
 */
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// This file contains const strings to be used logging.
    /// The reason we add them as consts to this file is so that we can localize and modify them from one place.
    /// </summary>
    public static class AILogConst
    {
        /// <summary>
        /// Entries that end in ": " or another trailing space are labels and only read correctly
        /// with a value appended; entries without one, such as NO_PLAN_TO_EXECUTE, are complete on
        /// their own.
        /// </summary>
        public const string COULD_NOT_FIND_ABILITY_WITH_ATTRIB = "Could not find ability with attribute: ";
        /// <summary>
        /// Because these are const, their text is copied into each compiled caller, so code in
        /// another assembly keeps the old wording until it is rebuilt.
        /// </summary>
        public const string BLOODHOUND_TARGET = "Bloodhound target: ";
        /// <summary>
        /// The trailing space keeps the dashes apart from whatever text is appended after them.
        /// </summary>
        public const string START_NEW_BEHAVIOUR = "---- Start behaviour ";        
        public const string BEHAVIOUR_GOT_SCORE = "Behaviour got score: ";
        public const string NO_PLAN_TO_EXECUTE = "No plan to execute";
        public const string USE_BEHAVIOUR = "USE BEHAVIOUR ==> ";
        /// <summary>
        /// Three spaces and no text; joining it n times indents by 3n columns, so two copies give
        /// six.
        /// </summary>
        public const string INDENT = "   ";
        public const string ABORT_NOT_VISIBLE_TO_PLAYERS = "Abort, no players can see me";
        public const string TRY_USE_ABILITY = "Try use ability: ";
        public const string USE_ABILITY = "Using ability: ";
        public const string NUMBER_OF_VALID_TARGETS = "Number of valid targets: ";
        public const string ABORT_CANNOT_SEE_ANY_TARGETS = "Abort, cannot see any targets.";
        public const string STANDING_IN_CORRECT_RANGE = "Standing in correct range ";
        public const string NO_TARGETS_IN_RANGE = "No targets in range";
        public const string NEED_TO_MOVE_TOWARDS_TARGET = "Needs to move towards target";
        public const string INVALID_MOVE = "This is an invalid move";
        public const string REACHED_TARGET_DEST = "Reached target tile/destination";
        public const string ATTACKING_TILE = "Attacking target on tile ";
        public const string RANDOM_SKIP_BEHAVIOUR = "Randomness: don't use this behaviour";
        public const string CANNOT_REACH_TARGET_THIS_ROUND = "Cannot reach my target this round";
        public const string FOUND_ATTACK_TARGET = "Found best visible attack target: ";
        public const string SLEEPING = "Abort, I am sleeping";
        public const string FOUND_ADJACANT_TILE = "Found adjacant tile here: ";
        public const string COULD_NOT_FIND_TILE_ADJACANT_TO_PIECE = "Could not find valid tile adjacant to piece: ";
        public const string NO_ABILITY_MATCHED_ATTRIBUTE = "Found no abilities that matches AbilityAttribute: ";
        /// <summary>
        /// Each arrow label keeps a trailing space, so a tile or piece appended after it reads as
        /// "Move Towards Piece ---&gt; " plus the value.
        /// </summary>
        public const string MOVE_TOWARDS_TILE = "Move Towards Tile ---> ";
        public const string MOVE_TOWARDS_PIECE = "Move Towards Piece ---> ";
        public const string TELEPORT_TOWARDS_TILE = "Teleport Towards Tile ---> ";
        public const string MOVE_COLLIDED_WITH_INTERACTABLE = "Collided with interactable, interact with it! ";
        public const string MOVE_STAND_ON_TOP_OF_INTERACTABLE = "Standing on top of interactable: interact! ";
        public const string RANGED_CANNOT_MOVE_TO_GOOD_SPOT = "Cannot move to a good spot, abort!";
        public const string RANGED_TRY_SHOOT_BARREL = "Will try to shoot a barrel if it hurts an enemy: ";
        public const string PATROL_TOWARDS_TARGET = "Patrol towards target: ";
        public const string PATROL_TOWARDS_TILE = "Patrol towards tile: ";
        /// <summary>
        /// Label for a count of rounds, so it reads with a number appended, e.g. "Patrol towards
        /// goal for number of rounds: 3".
        /// </summary>
        public const string PATROL_FOR_NUMBER_OF_ROUNDS = "Patrol towards goal for number of rounds: ";
        public const string SPAWN_NO_FREE_TILE_FOUND = "Could not find free tile to spawn on";
        public const string SPAWN_USING_ABILITY = "Spawning a new piece using ability: ";
        public const string SPAWN_ON_TILE = "Spawning a new piece on tile: ";
        public const string SWARM_VISIBLE_RATS_COUNT = "Number of visible rats: ";
        public const string SWARM_CLOSEST_NEST = "Closest ratsNest: ";
        public const string SWARM_NO_RATSNEST = "No ratsnest, abort swarmBehaviour";
        /// <summary>
        /// FLEE_NOT_FLEEING is a whole message, while FLEE_FLEEING_TO ends in a space and is
        /// completed by the destination appended to it.
        /// </summary>
        public const string FLEE_NOT_FLEEING = "I am not fleeing";
        public const string FLEE_FLEEING_TO = "Feeling to ";
        public const string FOLLOW_CAN_SEE_PLAYER = "I can see the player I'm following: ";
        public const string FOLLOW_DIST = "Dist to player I'm following: ";
        public const string LEECH_ALREADY_AT_FULL_HEALTH = "Already at max health";
        public const string ATTACKRETREAT_NOWHERE_TO_RUN = "AttackAndRetreat, but nowhere to run to";
        public const string ATTACKRETREAT_TO_TILE = "AttackAndRetreat to tile ";
        /// <summary>
        /// The four FLEE_TO_FOW entries have no trailing separator, so they are written as whole
        /// messages rather than as labels.
        /// </summary>
        public const string FLEE_TO_FOW_FLEEING = "Got loot and running away";
        public const string FLEE_TO_FOW_NO_LOOT = "No loot yet";
        public const string FLEE_TO_FOW_DMG_DONE = "Dealt enough damage. Running away";
        public const string FLEE_TO_FOW_LOW_HP = "Too low health; running away!";
        public const string ABORT_HEAL_FROM_FOW = "Players see me, aborting heal";
        public const string ABILITY_MAY_NOT_TARGET_EMPTY_TILES = "This ability may not target empty tiles: ";
    }
}
