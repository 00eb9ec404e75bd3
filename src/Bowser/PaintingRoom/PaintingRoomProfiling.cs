/*
 * Declares Unity Profiler counters for the painting room, in two groups: texture-update job counts
 * and network patch message counts and sizes. Each counter is a static ProfilerCounterValue<int>,
 * created once when its nested class is first used and named by the string constant declared just
 * above it. Every counter flushes at the end of each frame and then resets to zero, so the
 * Profiler shows per-frame values rather than running totals.
 */
using System;
using Unity.Profiling;

namespace Bowser.PaintingRoom {
	public static class PaintingRoomProfiling {
		/// <summary>
		/// Queued and processed counts for local and remote texture jobs, all reported under the
		/// Scripts profiler category.
		/// </summary>
		public static class TextureUpdate {
			public const string CATEGORY = "Texture Update";

			public const string LOCALJOB_COUNT = "Local Jobs Count";
			/// <summary>
			/// Because of ResetToZeroOnFlush, each frame starts from zero: if Value is raised by 3
			/// and then by 2 within one frame, the Profiler shows 5 for that frame and 0 for the
			/// next unless it is written again.
			/// </summary>
			public static readonly ProfilerCounterValue<int> QueuedLocalJobs = 
				new ProfilerCounterValue<int>(
						ProfilerCategory.Scripts, 
						LOCALJOB_COUNT, 
						ProfilerMarkerDataUnit.Count, 
						ProfilerCounterOptions.FlushOnEndOfFrame 
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string LOCALJOB_PROCESSED = "Local Jobs Processed";
			public static readonly ProfilerCounterValue<int> ProcessedLocalJobs =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Scripts, 
						LOCALJOB_PROCESSED, 
						ProfilerMarkerDataUnit.Count, 
						ProfilerCounterOptions.FlushOnEndOfFrame 
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string REMOTEJOB_COUNT = "Remote Jobs";
			public static readonly ProfilerCounterValue<int> QueuedRemoteJobs =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Scripts, 
						REMOTEJOB_COUNT, 
						ProfilerMarkerDataUnit.Count, 
						ProfilerCounterOptions.FlushOnEndOfFrame 
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string REMOTEJOB_PROCESSED = "Remote Jobs Processed";
			public static readonly ProfilerCounterValue<int> ProcessedRemoteJobs =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Scripts, 
						REMOTEJOB_PROCESSED, 
						ProfilerMarkerDataUnit.Count, 
						ProfilerCounterOptions.FlushOnEndOfFrame 
							| ProfilerCounterOptions.ResetToZeroOnFlush);
		}
		/// <summary>
		/// Outgoing and incoming patch message sizes and counts, reported under the Network
		/// profiler category.
		/// </summary>
		public static class Network {
			public const string CATEGORY = "Network";
			public const string OUTGOING_PATCHMESSAGESIZE = "Outgoing Msg Size";
			/// <summary>
			/// Size counters use the Bytes unit so the Profiler formats them as byte amounts; the
			/// matching count counters use the Count unit.
			/// </summary>
			public static readonly ProfilerCounterValue<int> OutgoingPatchMessageSize =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Network,
						OUTGOING_PATCHMESSAGESIZE,
						ProfilerMarkerDataUnit.Bytes,
						ProfilerCounterOptions.FlushOnEndOfFrame
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string OUTGOING_PATCHMESSAGECOUNT = "Outgoing Msg Count";
			public static readonly ProfilerCounterValue<int> OutgoingPatchMessageCount =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Network,
						OUTGOING_PATCHMESSAGECOUNT,
						ProfilerMarkerDataUnit.Count,
						ProfilerCounterOptions.FlushOnEndOfFrame
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string INCOMING_PATCHMESSAGESIZE = "Incoming Msg Size";
			public static readonly ProfilerCounterValue<int> IncomingPatchMessageSize =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Network,
						INCOMING_PATCHMESSAGESIZE,
						ProfilerMarkerDataUnit.Bytes, 
						ProfilerCounterOptions.FlushOnEndOfFrame
							| ProfilerCounterOptions.ResetToZeroOnFlush);

			public const string INCOMING_PATCHMESSAGECOUNT = "Incoming Msg Count";
			public static readonly ProfilerCounterValue<int> IncomingPatchMessageCount =
				new ProfilerCounterValue<int>(
						ProfilerCategory.Network,
						INCOMING_PATCHMESSAGECOUNT,
						ProfilerMarkerDataUnit.Count, 
						ProfilerCounterOptions.FlushOnEndOfFrame
							| ProfilerCounterOptions.ResetToZeroOnFlush);
		}
	}
}
