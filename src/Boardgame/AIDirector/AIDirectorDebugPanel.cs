/*
 * Records AI director diagnostics and formats numbers as Unity rich text for an on-screen panel.
 * Each entry kind is a plain data class built by a static Create method. Its public Add method
 * lazily creates the matching list and stores the entry. For every kind except the monster deck
 * one, Add also writes a comma-separated row through RG.Log, preceded by a header row the first
 * time that kind is logged on this instance. The private string helpers wrap values in color and
 * bold tags, choosing colors through IntToStringGradient. SetupPanel stores the context reference.
 */
using System.Collections.Generic;
using Boardgame.AIDirector;
using Prototyping;
using UnityEngine;


namespace Boardgame.AIDirector
{
	public class AIDirectorDebugPanel : MonoBehaviour
	{
		/// <summary>
		/// Read once in the field initializer, when the component instance is created, with false
		/// as the default; later config changes do not update this copy.
		/// </summary>
		private bool config_enableDebugPanel = AlmeTo.Config.Bool( "AiDirectior2-EnableDebugPanel", false );
		private bool masterShowHide = true;


		public void SetupPanel( AIDirectorContext context )
		{
			// Only caches the reference; nothing here checks it, so a null context is stored as
			// is.
			context_reference = context;
		}


		/// <summary>
		/// Zero renders grey and unbolded, any other value white and bold; for example 3 becomes a
		/// bold white 3.
		/// </summary>
		string IntToStringBoldIfNonZero( int value )
		{
			if( value == 0 ) return "<color=#" + ColorUtility.ToHtmlStringRGB( Color.grey ) + ">" + value + "</color>";
			return "<b><color=#" + ColorUtility.ToHtmlStringRGB( Color.white ) + ">" + value + "</color></b>";
		}

		/// <summary>
		/// Bold white only when value and polarity are both true; with polarity false every value,
		/// true included, renders grey, and the text is the bool's own True or False.
		/// </summary>
		string BoolToStringBoldIfTrue( bool value, bool polarity )
		{
			if( ( value == true ) && ( polarity == true ) ) return "<b><color=#" + ColorUtility.ToHtmlStringRGB( Color.white ) + ">" + value + "</color></b>";
			return "<color=#" + ColorUtility.ToHtmlStringRGB( Color.grey ) + ">" + value + "</color>";
		}
		/// <summary>
		/// Mid is the midpoint of min and max, e.g. min 10 and max 30 give mid 20, so a value of 25
		/// lerps halfway from green to red; the casts to float keep the halving from truncating.
		/// </summary>
		string RoundPIByPlayerCountLogGradient( int value, int min, int max )
		{
			return
				IntToStringGradient( value, ( float ) min, ( float ) ( min + max ) * 0.5f, ( float ) max, Color.blue, Color.green, Color.red, true, true );
		}
		string RoundLogPIGradient( int value )
		{
			// RoundLogPI, SpawnLog, ThreatDistances and SpentSpawnBudget all use the 5, 30, 65
			// green-yellow-red bands with zero grey and unbolded; e.g. 20 gives Lerp(green,
			// yellow, 15/25 = 0.6).
			return IntToStringGradient( value, 5, 30, 65, Color.green, Color.yellow, Color.red, true, true );
		}
		string SpawnLogGradient( int value )
		{
			return IntToStringGradient( value, 5, 30, 65, Color.green, Color.yellow, Color.red, true, true );
		}
		string EnemyPiecesOnBoardGradient( int value )
		{
			// Green at 0 and below, yellow exactly at 10, red from 25 up; zero is caught first by
			// the grey rule, so it never shows green.
			return IntToStringGradient( value, 0, 10, 25, Color.green, Color.yellow, Color.red, true, true );
		}
		string ThreatDistancesGradient( int value )
		{
			return IntToStringGradient( value, 5, 30, 65, Color.green, Color.yellow, Color.red, true, true );
		}
		string SpentSpawnBudgetGradient( int value )
		{
			return IntToStringGradient( value, 5, 30, 65, Color.green, Color.yellow, Color.red, true, true );
		}
		string DistanceToEntryExitGradient( int value )
		{
			// Both zero flags are off, so 0 reaches the floatValue <= min branch, takes minColor
			// grey, and is printed bold.
			return IntToStringGradient( value, 0, 28, 56, Color.grey, Color.cyan, Color.blue, false, false );
		}

		string RoundNumberGradient( int value )
		{
			// With min 1 and greyIfZero off, both 0 and 1 fall into the min branch and show grey,
			// bold because unboldIfZero is false.
			return IntToStringGradient( value, 1, 10, 15, Color.grey, Color.yellow, Color.red, false, false );
		}

		string SetStringColor( string text, Color color )
		{
			// Wraps any text, not only numbers; ToHtmlStringRGB drops the alpha channel, so
			// transparency in the color has no effect.
			return "<color=#" + ColorUtility.ToHtmlStringRGB( color ) + ">" + text + "</color>";
		}

		/// <summary>
		/// Picks a color by band: grey for zero if greyIfZero, minColor at or below min, maxColor
		/// at or above max, midColor exactly at mid, else a linear blend inside the lower or upper
		/// half. With min &lt; mid &lt; max every value matches one branch. Example: min 5, mid 30,
		/// max 65, value 40 gives Lerp(yellow, red, 10/35 ≈ 0.29).
		/// </summary>
		string IntToStringGradient( int value, float min, float mid, float max, Color minColor, Color midColor, Color maxColor, bool unboldIfZero = true, bool greyIfZero = true )
		{
			// Working in float keeps the Lerp fractions from integer division; this float is also
			// what gets printed, e.g. 40 prints as 40.
			float floatValue = ( float ) value;
			Color givenColor = Color.magenta;
			if( ( greyIfZero == true ) && ( floatValue == 0 ) ) givenColor = Color.grey;
			else if( floatValue <= min ) givenColor = minColor;
			else if( floatValue >= max ) givenColor = maxColor;
			else if( floatValue == mid ) givenColor = midColor;
			else if( ( floatValue > min ) && ( floatValue < mid ) ) givenColor = Color.Lerp( minColor, midColor, ( floatValue - min ) / ( mid - min ) );
			else if( ( floatValue > mid ) && ( floatValue < max ) ) givenColor = Color.Lerp( midColor, maxColor, ( floatValue - mid ) / ( max - mid ) );

			// unboldIfZero only decides whether a zero is left un-bolded.
			// Non-zero values are always bold, and zero is bold when the flag is false.
			if( ( floatValue == 0 ) && ( unboldIfZero == true ) ) return "<color=#" + ColorUtility.ToHtmlStringRGB( givenColor ) + ">" + floatValue + "</color>";
			return "<b><color=#" + ColorUtility.ToHtmlStringRGB( givenColor ) + ">" + floatValue + "</color></b>";

		}

		// data
		AIDirectorContext context_reference;

		// styles
		bool hasStylesBeenSetup = false;
		GUIStyle unTriggered;
		GUIStyle empty;
		GUIStyle spawned;
		GUIStyle spawnedBig;

		// debug panel variables
		bool showZones = false;
		bool showLog = false;
		bool showRoundLog = false;
		bool showUnspent = false;
		bool showThreatDistances = false;
		bool showPIByPlayerCount = false;
		bool showZoneConversion = false;
		bool showLevelMetrics = false;
		bool showDeckState = false;

		const int standardSpacer = 8;

		#region Spawn Log Entry
		// Logging spawning
		public class SpawnLogEntry
		{
			/// <summary>
			/// Plain data record for one spawn event; CreateSpawnLogEntry copies each argument into
			/// its matching field.
			/// </summary>
			public int roundIndex;
			public AIDirectorController2.SpawnType spawnType;
			public bool usedUnspent;
			public int spawnPoints;
			public SpawnZoneTag spawnZoneTag;
			public float pacingPatternModifier;

			public static SpawnLogEntry CreateSpawnLogEntry( AIDirectorController2.SpawnType type, int roundIndex, bool usedUnspent, int spawnPoints, SpawnZoneTag tag, float pacingPatternModifier )
			{
				SpawnLogEntry entry = new SpawnLogEntry();
				entry.spawnType = type;
				entry.roundIndex = roundIndex;
				entry.usedUnspent = usedUnspent;
				entry.spawnPoints = spawnPoints;
				entry.spawnZoneTag = tag;
				entry.pacingPatternModifier = pacingPatternModifier;
				return entry;
			}

		}

		bool hasLogged_spawnLogEntries = false;
		/// <summary>
		/// Stays null until the first AddSpawnLogEntry; no shown code removes entries, so it grows
		/// for the component's lifetime.
		/// </summary>
		List<SpawnLogEntry> spawnLogEntries = null;

		public void AddSpawnLogEntry( SpawnLogEntry entry ) // example: $.AIDirectorDebugPanel.AddSpawnLogEntry( $.SpawnLogEntry.CreateSpawnLogEntry($.AIDirectorController2.SpawnType.Regular, 1, false, 32, $.SpawnZoneTag.NORMAL, 0))
		{
			if( spawnLogEntries == null ) spawnLogEntries = new List<SpawnLogEntry>();
			spawnLogEntries.Add( entry );
			// Each add writes its row immediately rather than batching, and the entry is already
			// in the list before the write runs.
			LogSpawnLogEntry( entry );
		}

		void LogSpawnLogEntry( SpawnLogEntry entry )
		{
			// The flag makes the header print once per panel instance, before the first row, so
			// the RG.Log output reads as CSV.
			if( hasLogged_spawnLogEntries == false )
			{
				RG.Log( "SpawnLogEntry,Round,Type,Points,Tag,UsedUnspent?" );
				hasLogged_spawnLogEntries = true;
			}
			// Columns follow the header order: round, type, points, tag, usedUnspent; ToString
			// writes the enum names.
			RG.Log( "SpawnLogEntry," + entry.roundIndex + "," + entry.spawnType.ToString() + "," + entry.spawnPoints + "," + entry.spawnZoneTag.ToString() + "," + entry.usedUnspent.ToString() );
		}

		#endregion

		#region Round Log Entry
		// Logging Round Data
		public class RoundLogEntry
		{
			public int roundIndex;

			public int FloorIndex;
			public int PowerIndexOnBoard;
			public int PowerIndexCrossover;
			public int EnemyPiecesOnBoard;
			public int PlayerPiecesOnboard;
			public bool SpikeLock;
			public string AdventureType;

			public static RoundLogEntry CreateRoundLogEntry( int roundIndex, int floorIndex, int PowerIndexOnBoard, int PowerIndexCrossover, int EnemyPiecesOnBoard, int PlayerPiecesOnboard, bool spikeLock, string adventureType )
			{
				RoundLogEntry entry = new RoundLogEntry();
				entry.roundIndex = roundIndex;
				entry.FloorIndex = floorIndex;
				entry.PowerIndexOnBoard = PowerIndexOnBoard;
				entry.PowerIndexCrossover = PowerIndexCrossover;
				entry.EnemyPiecesOnBoard = EnemyPiecesOnBoard;
				entry.PlayerPiecesOnboard = PlayerPiecesOnboard;
				entry.SpikeLock = spikeLock;
				entry.AdventureType = adventureType;
				return entry;
			}
		}

		bool hasLogged_roundLogEntries = false;
		List<RoundLogEntry> roundLogEntries = null;

		/// <summary>
		/// Same pattern as AddSpawnLogEntry: lazy list, store, then log a row.
		/// </summary>
		public void AddRoundLogEntry( RoundLogEntry entry )
		{
			if( roundLogEntries == null ) roundLogEntries = new List<RoundLogEntry>();
			roundLogEntries.Add( entry );
			LogRoundLogEntry( entry );
		}

		void LogRoundLogEntry( RoundLogEntry entry )
		{
			if( hasLogged_roundLogEntries == false )
			{
				RG.Log( "RoundLogEntry,Round,FloorIndex,PIsOnBoard,EnemiesOnBoard,PlayersOnboard,SpikeLock,AdventureType" );
				hasLogged_roundLogEntries = true;
			}
			// PowerIndexOnBoard fills the PIsOnBoard column; SpikeLock is written through bool's
			// default form, True or False.
			RG.Log( "RoundLogEntry," + entry.roundIndex + "," + entry.FloorIndex + "," + entry.PowerIndexOnBoard + "," + entry.EnemyPiecesOnBoard + "," + entry.PlayerPiecesOnboard + "," + entry.SpikeLock + "," + entry.AdventureType );
		}
		#endregion
		#region Round Threat Distance Entry
		/// <summary>
		/// One round's threat distances; PowerIndexBuckets supplies one value per range labelled in
		/// the log header.
		/// </summary>
		public class RoundThreatDistanceEntry
		{
			public int roundIndex;
			
			public int distancePerStep;
			public List<int> PowerIndexBuckets;

			/// <summary>
			/// Builds a RoundThreatDistanceEntry and stores the bucket list by reference, so the
			/// caller's later edits to that list change this entry too.
			/// </summary>
			public static RoundThreatDistanceEntry CreateRoundLogEntry( int roundIndex, int distancePerStep, List<int> PowerIndexBuckets )
			{
				RoundThreatDistanceEntry entry = new RoundThreatDistanceEntry();
				entry.roundIndex = roundIndex;
				entry.distancePerStep = distancePerStep;
				entry.PowerIndexBuckets = PowerIndexBuckets;
				return entry;
			}
		}

		bool hasLogged_roundThreatDistance = false;
		List<RoundThreatDistanceEntry> roundThreatDistance = null;

		public void AddRoundThreatDistanceEntry( RoundThreatDistanceEntry entry )
		{
			if( roundThreatDistance == null ) roundThreatDistance = new List<RoundThreatDistanceEntry>();
			// The entry is stored before logging, so if the row write throws on a short bucket
			// list the entry is still kept.
			roundThreatDistance.Add( entry );
			LogRoundThreatDistanceEntry( entry );
		}

		void LogRoundThreatDistanceEntry( RoundThreatDistanceEntry entry )
		{
			if( hasLogged_roundThreatDistance == false )
			{
				RG.Log( "RoundThreatDistanceEntry,Round,0-4,5-8,9-12,13-16,17-20,21-24,25-28,29-32,33-36,37-40" );
				hasLogged_roundThreatDistance = true;
			}
			// Reads indices 0 to 9 directly, so PowerIndexBuckets must hold at least ten values or
			// this throws ArgumentOutOfRangeException, and a null list throws
			// NullReferenceException; values past index 9 are not written.
			RG.Log( "RoundThreatDistanceEntry," + entry.roundIndex + "," + entry.PowerIndexBuckets[ 0 ] + "," + entry.PowerIndexBuckets[ 1 ] + "," + entry.PowerIndexBuckets[ 2 ] + "," + entry.PowerIndexBuckets[ 3 ] + "," + entry.PowerIndexBuckets[ 4 ] + "," + entry.PowerIndexBuckets[ 5 ] + "," + entry.PowerIndexBuckets[ 6 ] + "," + entry.PowerIndexBuckets[ 7 ] + "," + entry.PowerIndexBuckets[ 8 ] + "," + entry.PowerIndexBuckets[ 9 ] );
		}

		#endregion
		// Logging Zone Conversions
		#region Zone Conversion Entry
		public class ZoneConversionEntry
		{
			public int roundIndex;
			public string InitialZoneTag;
			public string NewZoneTag;

			public static ZoneConversionEntry CreateZoneConversionEntry( int roundIndex, string InitialZoneTag, string NewZoneTag )
			{
				ZoneConversionEntry entry = new ZoneConversionEntry();
				entry.roundIndex = roundIndex;
				entry.InitialZoneTag = InitialZoneTag;
				entry.NewZoneTag = NewZoneTag;
				return entry;
			}
		}

		bool hasLogged_zoneConversionEntries = false;
		List<ZoneConversionEntry> zoneConversionEntries = null;

		public void AddZoneConversionEntry( ZoneConversionEntry entry )
		{
			if( zoneConversionEntries == null ) zoneConversionEntries = new List<ZoneConversionEntry>();
			zoneConversionEntries.Add( entry );
			LogZoneConversionEntry( entry );
		}

		void LogZoneConversionEntry( ZoneConversionEntry entry )
		{
			if( hasLogged_zoneConversionEntries == false )
			{
				RG.Log( "ZoneConversionEntry,Round,OldZoneTag,NewZoneTag" );
				hasLogged_zoneConversionEntries = true;
			}


			// Tags arrive as strings and are written unchanged.
			RG.Log( "ZoneConversionEntry," + entry.roundIndex + "," + entry.InitialZoneTag + "," + entry.NewZoneTag );
		}
		#endregion

		// Logging level metrics
		#region Level Metrics Entry
		public class LevelMetricsEntry
		{
			public string mapName;
			public int Zone1Count;
			public int Zone2Count;
			public int NormalCount;
			public int Zone2InnerCount;
			public int Zone2OuterCount;
			/// <summary>
			/// Passed in by the caller, not summed from the zone counts above.
			/// </summary>
			public int totalNumSpawnZones;

			public static LevelMetricsEntry CreateLevelMetricsEntry( string mapName, int Zone1Count, int Zone2Count, int NormalCount, int Zone2InnerCount, int Zone2OuterCount, int totalNumSpawnZones )
			{
				LevelMetricsEntry entry = new LevelMetricsEntry();
				entry.mapName = mapName;
				entry.Zone1Count = Zone1Count;
				entry.Zone2Count = Zone2Count;
				entry.NormalCount = NormalCount;
				entry.Zone2InnerCount = Zone2InnerCount;
				entry.Zone2OuterCount = Zone2OuterCount;
				entry.totalNumSpawnZones = totalNumSpawnZones;
				return entry;
			}
		}

		bool hasLogged_LevelMetricsEntries = false;
		List<LevelMetricsEntry> LevelMetricsEntries = null;

		public void AddLevelMetricsEntry( LevelMetricsEntry entry )
		{
			if( LevelMetricsEntries == null ) LevelMetricsEntries = new List<LevelMetricsEntry>();
			LevelMetricsEntries.Add( entry );
			LogLevelMetricsEntry( entry );
		}

		void LogLevelMetricsEntry( LevelMetricsEntry entry )
		{
			if( hasLogged_LevelMetricsEntries == false )
			{
				// The header lists Zone1, Normal, Zone2O, Zone2, Zone2I, an order unlike the field
				// declarations; the row below follows the header order.
				RG.Log( "LevelMetricsEntry,Level,Zone1,Normal,Zone2O,Zone2,Zone2I,TotalZoneCount" );
				hasLogged_LevelMetricsEntries = true;
			}
			RG.Log( "LevelMetricsEntry," + entry.mapName + "," + entry.Zone1Count + "," + entry.NormalCount + "," + entry.Zone2OuterCount + "," + entry.Zone2Count + "," + entry.Zone2InnerCount + "," + entry.totalNumSpawnZones );
		}
		#endregion

		//------------------------------------- Dealing with CreatureDecks-------------------------------
		#region MonsterDeck Spawn Log
		public class MonsterDeckLogEntry
		{
			/// <summary>
			/// Three parallel groups (standard, spike, boss), each with a name, priority and redraw
			/// flags, a deck index and an out-of-range flag.
			/// </summary>
			public string standardCreatureName;
			public bool standardIsPriority;
			public bool standardIsRedrawEnabled;
			public int standardDeckIndex;
			public bool standardOutOfRange;

			public string spikeCreatureName;
			public bool spikeIsPriority;
			public bool spikeIsRedrawEnabled;
			public int spikeDeckIndex;
			public bool spikeOutOfRange;

			public string bossCreatureName;
			public bool bossIsPriority;
			public bool bossIsRedrawEnabled;
			public int bossDeckIndex;
			public bool bossOutOfRange;

			/// <summary>
			/// The three out-of-range flags come last in the parameter list, after all three
			/// groups, so callers must pass them in that trailing order.
			/// </summary>
			public static MonsterDeckLogEntry CreateMonsterDeckLogEntry( string standardCreatureName, bool standardIsPriority, bool standardIsRedrawEnabled, int standardDeckIndex,
				string spikeCreatureName, bool spikeIsPriority, bool spikeIsRedrawEnabled, int spikeDeckIndex,
				string bossCreatureName, bool bossIsPriority, bool bossIsRedrawEnabled, int bossDeckIndex,
				bool standardOOR, bool spikeOOR, bool bossOOR
			)
			{
				MonsterDeckLogEntry entry = new MonsterDeckLogEntry();
				entry.standardCreatureName = standardCreatureName;
				entry.standardIsPriority = standardIsPriority;
				entry.standardIsRedrawEnabled = standardIsRedrawEnabled;
				entry.standardDeckIndex = standardDeckIndex;
				entry.standardOutOfRange = standardOOR;

				entry.spikeCreatureName = spikeCreatureName;
				entry.spikeIsPriority = spikeIsPriority;
				entry.spikeIsRedrawEnabled = spikeIsRedrawEnabled;
				entry.spikeDeckIndex = spikeDeckIndex;
				entry.spikeOutOfRange = spikeOOR;

				entry.bossCreatureName = bossCreatureName;
				entry.bossIsPriority = bossIsPriority;
				entry.bossIsRedrawEnabled = bossIsRedrawEnabled;
				entry.bossDeckIndex = bossDeckIndex;
				entry.bossOutOfRange = bossOOR;
				return entry;
			}

		}

		bool hasLogged_MonsterDeckLogEntries = false;
		List<MonsterDeckLogEntry> MonsterDeckLogEntries = null;

		public void ClearMonsterDeckLog()
		{
			// Empties the list but keeps the instance; before any add the list is still null and
			// this does nothing.
			if( MonsterDeckLogEntries != null ) MonsterDeckLogEntries.Clear();

		}
		/// <summary>
		/// Unlike the other Add methods this only stores the entry and writes nothing to RG.Log, so
		/// hasLogged_MonsterDeckLogEntries is never set here.
		/// </summary>
		public void AddMonsterDeckLogEntry( MonsterDeckLogEntry entry )
		{
			if( MonsterDeckLogEntries == null ) MonsterDeckLogEntries = new List<MonsterDeckLogEntry>();
			MonsterDeckLogEntries.Add( entry );
		}
		#endregion
	}
}
