/*
 * Records painting edits as undoable entries in a fixed ring of SNAPSHOT_COUNT preallocated slots.
 * Tick keeps one recording snapshot per hand and decides when a stroke ends, using either the held
 * tool's input or whether it has painted recently. RecordFillPixel adds pixel changes to whichever
 * hand snapshot SetActiveToolToRecord chose, and each finished stroke is copied into the ring.
 * RecordFill saves a full copy of the canvas patches before a fill. latestSnapshotNode marks the
 * newest applied entry: Undo restores its old colors and steps back, Redo replays the next
 * non-vacant entry, and every new entry clears the slots after it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bowser.PaintingRoom
{
	public class HistoryManager : IHistoryManager
	{
		private IPaintingToolsHandler paintingToolsHandler;
		private ICanvasHandler canvasHandler;
		private IColorManager colorManager;

		/// <summary>
		/// Holds exactly SNAPSHOT_COUNT nodes from construction on; slots are reused and rotated,
		/// and no node is ever added or dropped.
		/// </summary>
		private LinkedList<PaintingSnapshot> history;
		/// <summary>
		/// Null means there is nothing to undo, either because history is empty or because
		/// everything has been undone; otherwise this is the node whose change is currently
		/// applied. Non-vacant slots after it form the redo chain.
		/// </summary>
		private LinkedListNode<PaintingSnapshot> latestSnapshotNode;
		
		private int canvasResolution;
		
		private PaintingSnapshot leftHandActiveSnapshot;
		private PaintingSnapshot rightHandActiveSnapshot;
		/// <summary>
		/// Target of RecordFillPixel; it points at one of the two hand snapshots and stays null
		/// until SetActiveToolToRecord is first called.
		/// </summary>
		private PaintingSnapshot activeSnapshot;
		public const float STROKE_TIME_OUT = 0.4f;

		public const int SNAPSHOT_COUNT = 5;
		private enum SnapshotType { Vacant, PaintingToolSnapshot, FillSnapshot }

		private class PaintingSnapshot
		{
			public SnapshotType type;
			public PaintingToolData paintingTool;
			public bool wasInputActive;
			public bool wasPaintingStroke;
			public float strokeTimeOut = -1f;
			/// <summary>
			/// Keyed by y * canvasResolution + x. Holds the color a pixel had before its first
			/// change in this snapshot, while newColors holds the last color assigned to it.
			/// </summary>
			public Dictionary<int, byte> previousColors;
			public Dictionary<int, byte> newColors;
			public byte[][] fillPreviousCanvasData;
			public Color32[][] fillPreviousColorData;
			public byte fillNewColorIndex;

			
			public PaintingSnapshot(int patchSizeCount, int patchPixelCount)
			{
				paintingTool = null;
				
				previousColors = new Dictionary<int, byte>();
				newColors = new Dictionary<int, byte>();

				fillPreviousCanvasData = new byte[patchSizeCount][];
				fillPreviousColorData = new Color32[patchSizeCount][];
				for (int i = 0; i < patchSizeCount; i++)
				{
					fillPreviousCanvasData[i] = new byte[patchPixelCount];
					fillPreviousColorData[i] = new Color32[patchPixelCount];
				}
			}
		}

		public HistoryManager(IPaintingToolsHandler paintingToolsHandler, ICanvasHandler canvasHandler, IColorManager colorManager, int canvasResolution, int canvasPatchCount, int canvasPatchPixelCount)
		{
			this.paintingToolsHandler = paintingToolsHandler;
			this.canvasHandler = canvasHandler;
			this.colorManager = colorManager;
			this.canvasResolution = canvasResolution;
			
			history = new LinkedList<PaintingSnapshot>();
			for (int i = 0; i < SNAPSHOT_COUNT; i++)
			{
				history.AddLast(new PaintingSnapshot(canvasPatchCount, canvasPatchPixelCount));
			}

			leftHandActiveSnapshot = new PaintingSnapshot(canvasPatchCount, canvasPatchPixelCount);
			rightHandActiveSnapshot = new PaintingSnapshot(canvasPatchCount, canvasPatchPixelCount);
		}

		public void Tick(float deltaTime)
		{
			UpdateActiveSnapshot(ref leftHandActiveSnapshot, paintingToolsHandler.LeftHandPaintingTool, deltaTime);
			UpdateActiveSnapshot(ref rightHandActiveSnapshot, paintingToolsHandler.RightHandPaintingTool, deltaTime);
		}

		/// <summary>
		/// Called once per hand with that hand's snapshot, passed by ref. If the held tool
		/// reference differs from the recorded one, the snapshot ends. Otherwise a tool that needs
		/// input ends it when input is released after being pressed, and a stroke tool ends it once
		/// it has stopped painting for STROKE_TIME_OUT seconds.
		/// </summary>
		private void UpdateActiveSnapshot(ref PaintingSnapshot activeSnapshot, PaintingToolData heldPaintingTool, float deltaTime)
		{
			if (activeSnapshot.paintingTool != null) //snapshot is recording
			{
				if (activeSnapshot.paintingTool != heldPaintingTool) //the held tool changed or snapshot changed
				{
					CopySnapshotIntoHistory(activeSnapshot);
					if (heldPaintingTool != null)
					{
						BeginNewSnapshot(activeSnapshot, heldPaintingTool);
					}
					else
					{
						ClearSnapshot(activeSnapshot);
					}
				}
				else //'ends' when no longer active
				{
					if (heldPaintingTool.requiresInputToActivate)
					{
						if (!activeSnapshot.wasInputActive && heldPaintingTool.inputIsActive)
						{
							activeSnapshot.wasInputActive = true;
						}
						else if (activeSnapshot.wasInputActive && !heldPaintingTool.inputIsActive)
						{
							CopySnapshotIntoHistory(activeSnapshot);
							BeginNewSnapshot(activeSnapshot, heldPaintingTool);
						}
					}
					else if (heldPaintingTool.strokeEnabled)
					{
						if (!activeSnapshot.wasPaintingStroke && heldPaintingTool.DidPaintRecently())
						{
							activeSnapshot.wasPaintingStroke = true;
							activeSnapshot.strokeTimeOut = -1f;
						}
						else if (activeSnapshot.wasPaintingStroke && !heldPaintingTool.DidPaintRecently())
						{
							// Painting has stopped, so the countdown starts. If DidPaintRecently
							// turns true again before it expires, the branch above resets it to -1
							// and the pause becomes part of the same snapshot. At 0.1 s per tick,
							// the snapshot is committed after about four ticks.
							activeSnapshot.strokeTimeOut = STROKE_TIME_OUT;
							activeSnapshot.wasPaintingStroke = false;
						}
						
						if (!activeSnapshot.wasPaintingStroke && activeSnapshot.strokeTimeOut > 0)
						{
							activeSnapshot.strokeTimeOut -= deltaTime;
							if (activeSnapshot.strokeTimeOut <= 0f)
							{
								CopySnapshotIntoHistory(activeSnapshot);
								BeginNewSnapshot(activeSnapshot, heldPaintingTool);
							}
						}						
					}
				}
			}
			else //snapshot is vacant
			{
				if (heldPaintingTool != null)
				{
					// A vacant snapshot starts recording as soon as this hand holds a tool.
					BeginNewSnapshot(activeSnapshot, heldPaintingTool);
				}
			}
		}

		private void ClearSnapshot(PaintingSnapshot snapshot)
		{
			snapshot.paintingTool = null;
			snapshot.wasInputActive = false;
			snapshot.wasPaintingStroke = false;
			snapshot.previousColors.Clear();
			snapshot.newColors.Clear();
			snapshot.strokeTimeOut = -1f;
			snapshot.type = SnapshotType.Vacant;
		}

		/// <summary>
		/// Clearing first keeps data from the previous stroke out. wasInputActive starts true if
		/// input is already held, so the release that follows ends this snapshot.
		/// </summary>
		private void BeginNewSnapshot(PaintingSnapshot snapshot, PaintingToolData paintingTool)
		{
			ClearSnapshot(snapshot);
			
			snapshot.type = SnapshotType.PaintingToolSnapshot;
			snapshot.paintingTool = paintingTool;
			snapshot.wasInputActive = paintingTool.requiresInputToActivate && paintingTool.inputIsActive;
		}
		
		private void CopySnapshotIntoHistory(PaintingSnapshot snapshot)
		{
			// A stroke that changed no pixel does not take a history slot.
			if (snapshot.previousColors.Count == 0) //No changes to record
			{
				return;
			}
		
			// At the last slot, the oldest node is moved to the end and overwritten, so only the
			// newest SNAPSHOT_COUNT entries are kept. With 5 slots, the sixth entry replaces the
			// first.
			if (latestSnapshotNode != null && latestSnapshotNode.Next == null)
			{
				PaintingSnapshot first = history.First.Value;
				history.RemoveFirst();
				history.AddLast(first);
				CopySnapshot(snapshot, history.Last.Value);
				
				latestSnapshotNode = history.Last;
			}
			else
			{
				if (latestSnapshotNode == null)
				{
					latestSnapshotNode = history.First;
					CopySnapshot(snapshot, latestSnapshotNode.Value);
				}
				else
				{
					LinkedListNode<PaintingSnapshot> nextNode = latestSnapshotNode.Next;
					CopySnapshot(snapshot, nextNode.Value);
					latestSnapshotNode = nextNode;
				}
				// Writing a new entry here discards any redo entries that followed it.
				ClearSnaphotsStartingFrom(latestSnapshotNode.Next);
			}
			
			DebugPrintHistory();
		}

		/// <summary>
		/// Picks the slot the same way CopySnapshotIntoHistory does, but returns it cleared so the
		/// caller can fill it; RecordFill uses this for fill entries.
		/// </summary>
		private PaintingSnapshot CreateEmptySnapshotInHistory()
		{
			if (latestSnapshotNode != null && latestSnapshotNode.Next == null)
			{
				PaintingSnapshot first = history.First.Value;
				history.RemoveFirst();
				history.AddLast(first);
				latestSnapshotNode = history.Last;
			}
			else
			{
				if (latestSnapshotNode == null)
				{
					latestSnapshotNode = history.First;
				}
				else
				{
					LinkedListNode<PaintingSnapshot> nextNode = latestSnapshotNode.Next;
					latestSnapshotNode = nextNode;
				}
				ClearSnaphotsStartingFrom(latestSnapshotNode.Next);
			}

			ClearSnapshot(latestSnapshotNode.Value);
			return latestSnapshotNode.Value;
		}

		private void ClearSnaphotsStartingFrom(LinkedListNode<PaintingSnapshot> startNode)
		{
			for (LinkedListNode<PaintingSnapshot> node = startNode; node != null; node = node.Next)
			{
				ClearSnapshot(node.Value);
			}
		}

		/// <summary>
		/// Clearing the target first means the Add calls below cannot meet keys left over from an
		/// older entry.
		/// </summary>
		private void CopySnapshot(PaintingSnapshot source, PaintingSnapshot target)
		{
			ClearSnapshot(target);
			target.type = source.type;
			target.paintingTool = source.paintingTool;
			
			foreach (KeyValuePair<int, byte> pair in source.previousColors)
			{
				target.previousColors.Add(pair.Key, pair.Value);
			}
			
			foreach (KeyValuePair<int, byte> pair in source.newColors)
			{
				target.newColors.Add(pair.Key, pair.Value);
			}
		}
		
		/// <summary>
		/// Any tool that is not the left-hand tool, null included, selects the right-hand snapshot.
		/// This must be called before RecordFillPixel.
		/// </summary>
		public void SetActiveToolToRecord(PaintingToolData paintingTool)
		{
			if (paintingTool == paintingToolsHandler.LeftHandPaintingTool)
			{
				activeSnapshot = leftHandActiveSnapshot;
			}
			else
			{
				activeSnapshot = rightHandActiveSnapshot;
			}
		}
		
		/// <summary>
		/// Pixels already at the new color are skipped. If a pixel changes twice in one snapshot,
		/// the first old color is kept and the last new color wins, so undo returns the pixel to
		/// its color from before the stroke. Example: with canvasResolution 512, x 3 and y 2 give
		/// key 1027.
		/// </summary>
		public void RecordFillPixel(int x, int y, byte newColorIndex, CanvasData canvasData)
		{
			byte pixelColorIndex = canvasHandler.GetPixelColorIndex(canvasData, x, y);
			if (newColorIndex == pixelColorIndex) 
			{
				return;
			}

			int pixelKey = y * canvasResolution + x;
			if (!activeSnapshot.previousColors.ContainsKey(pixelKey))
			{
				activeSnapshot.previousColors.Add(pixelKey, pixelColorIndex);
			}
			activeSnapshot.newColors[pixelKey] = newColorIndex;
		}

		/// <summary>
		/// Pending strokes from both hands are committed first so they come before the fill in
		/// history. A fill with the same color index as the latest fill entry adds nothing. Patch
		/// arrays are copied into the slot's preallocated buffers, which must be at least as large
		/// as the canvas patches.
		/// </summary>
		public void RecordFill(CanvasData canvasData, byte colorIndex)
		{
			CommitPendingStroke(leftHandActiveSnapshot);
			CommitPendingStroke(rightHandActiveSnapshot);
			if (IsSnapshotNodeValid(latestSnapshotNode)) 
			{
				PaintingSnapshot snapshot = latestSnapshotNode.Value;
				if (snapshot.type == SnapshotType.FillSnapshot && snapshot.fillNewColorIndex == colorIndex) 
				{
					//Not recording snapshot since the last was the same type with the same additional color and pixel locations
					return;
				}
			}
		
			PaintingSnapshot newSnapshot = CreateEmptySnapshotInHistory();
			for (int i = 0; i < canvasData.patchCanvasData.Length; i++)
			{
				System.Array.Copy(canvasData.patchCanvasData[i], newSnapshot.fillPreviousCanvasData[i], canvasData.patchCanvasData[i].Length);
				System.Array.Copy(canvasData.patchColorData[i], newSnapshot.fillPreviousColorData[i], canvasData.patchColorData[i].Length);
			}
			newSnapshot.fillNewColorIndex = colorIndex;
			newSnapshot.type = SnapshotType.FillSnapshot;
		}

		/// <summary>
		/// Ends a stroke that is still recording and restarts it with the same tool, so pixels
		/// painted later form a separate entry.
		/// </summary>
		private void CommitPendingStroke(PaintingSnapshot snapshot)
		{
			if (snapshot.paintingTool == null || snapshot.previousColors.Count == 0)
			{
				return;
			}
			PaintingToolData tool = snapshot.paintingTool;
			CopySnapshotIntoHistory(snapshot);
			BeginNewSnapshot(snapshot, tool);
		}

		public bool CanUndo()
		{
			return latestSnapshotNode != null;
		}
		
		/// <summary>
		/// A stroke entry puts back each pixel's saved previous color; the key decodes as x = key %
		/// canvasResolution and y = key / canvasResolution, so 1027 with 512 gives 3, 2. A fill
		/// entry restores the whole saved canvas. Undoing the first slot leaves latestSnapshotNode
		/// null.
		/// </summary>
		public void Undo()
		{
			if (latestSnapshotNode != null)
			{
				PaintingSnapshot snapshot = latestSnapshotNode.Value;
				CanvasData canvasData = canvasHandler.ActiveCanvas;
				switch (snapshot.type)
				{
					case SnapshotType.PaintingToolSnapshot:
						foreach (KeyValuePair<int, byte> pair in snapshot.previousColors)
						{
							int x = pair.Key % canvasResolution;
							int y = pair.Key / canvasResolution;
							canvasHandler.SetPixel(canvasData, x, y, pair.Value, colorManager.GetColor(pair.Value));
						}
						break;
					
					case SnapshotType.FillSnapshot:
						canvasHandler.SetAllPixels(canvasData, snapshot.fillPreviousCanvasData, snapshot.fillPreviousColorData);
						break;
				}

				latestSnapshotNode = latestSnapshotNode.Previous;
			}
			DebugPrintHistory();
		}
		
		private bool IsSnapshotNodeValid(LinkedListNode<PaintingSnapshot> snapshotNode)
		{
			return snapshotNode != null && snapshotNode.Value.type != SnapshotType.Vacant;
		}
		
		/// <summary>
		/// The next entry is the slot after latestSnapshotNode, or the first slot when everything
		/// has been undone; a Vacant slot ends the redo chain. A fill entry is replayed by filling
		/// with its stored color index.
		/// </summary>
		public void Redo()
		{
			LinkedListNode<PaintingSnapshot> nextNode = null;
			if (latestSnapshotNode != null && IsSnapshotNodeValid(latestSnapshotNode.Next))
			{
				nextNode = latestSnapshotNode.Next;
			}
			else if (latestSnapshotNode == null && IsSnapshotNodeValid(history.First))
			{
				nextNode = history.First;
			}
			
			if (nextNode != null)
			{
				PaintingSnapshot snapshot = nextNode.Value;
				CanvasData canvasData = canvasHandler.ActiveCanvas;
				switch (snapshot.type)
				{
					case SnapshotType.PaintingToolSnapshot:
						foreach (KeyValuePair<int, byte> pair in snapshot.newColors)
						{
							int x = pair.Key % canvasResolution;
							int y = pair.Key / canvasResolution;
							canvasHandler.SetPixel(canvasData, x, y, pair.Value, colorManager.GetColor(pair.Value));
						}
						break;
					
					case SnapshotType.FillSnapshot:
						canvasHandler.FillCanvas(canvasData, snapshot.fillNewColorIndex);
						break;
				}
				
				latestSnapshotNode = nextNode;
			}
			DebugPrintHistory();
		}

		/// <summary>
		/// Resets the ring and both hand recorders, so a stroke in progress is discarded too.
		/// </summary>
		public void ClearHistory()
		{
			latestSnapshotNode = null;
			ClearSnaphotsStartingFrom(history.First);
			ClearSnapshot(leftHandActiveSnapshot);
			ClearSnapshot(rightHandActiveSnapshot);
		}
		
		private void DebugPrintHistory() 
		{
		}
	}
}
