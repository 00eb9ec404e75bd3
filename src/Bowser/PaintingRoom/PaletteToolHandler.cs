/*
 * Runs the handheld palettes of the painting room. The player picks a color by pointing a hand and
 * pulling the trigger, or by touching the palette with a held tool's short ray, and that ray also
 * presses the undo, redo and palette-toggle buttons. The constructor wires every palette once;
 * SetActivePaletteTool turns one on, RemoveActivePaletteTool turns it off, and Tick does nothing
 * unless one is active. A picked color is written to the SyncedSlotColor at the palette's slot
 * index, whose SetNewColor handler moves the selected-color frame. The small/full choice is kept
 * in PlayerPrefs and sent to other clients through OnPhotonSerializeView.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Bowser.Core;
using Bowser.GameIntegration;
using Bowser.Interaction;

namespace Bowser.PaintingRoom
{
	public class PaletteToolHandler : IBowserPunObservable
	{
		/// <summary>
		/// PlayerPrefs key for the last chosen PaletteType, stored as an int; it is written on
		/// toggle and read when a palette becomes active.
		/// </summary>
		private static readonly string PAINTING_ROOM_PALETTE_TYPE = "painting_room_palette_type_key";

		private List<PaletteToolData> paletteTools;
		
		private PaintingToolsHandler paintingToolsHandler;
		private HistoryManager historyManager;
		private ColorManager colorManager;
		
		private PaletteToolData activePaletteTool;
		private const int MAX_RAYCAST_HITS = 16;
		/// <summary>
		/// Reused by RaycastNonAlloc each frame; hits past the first 16 are dropped.
		/// </summary>
		private RaycastHit[] raycastHits = new RaycastHit[MAX_RAYCAST_HITS];
		/// <summary>
		/// Tool rays only hit colliders on this layer, so palette planes, recent slots and buttons
		/// must sit on it.
		/// </summary>
		private readonly LayerMask paletteToolLayerMask = LayerMask.GetMask("BowserPointerCollision");
		private MaterialPropertyBlock materialPropertyBlock;
		private LocalPlayer localPlayer;
		private PointerData leftPointer;
		private PointerData rightPointer;
		private IPaintingRoomTracking tracking;
		private List<SyncedSlotColor> syncedSlotColors;
		private RecentColorsManager recentColorsManager;
		/// <summary>
		/// Marks "no palette cell": a hover result off the plane, or a set whose selected frame is
		/// hidden.
		/// </summary>
		private const int NO_COLOR = -1;
		/// <summary>
		/// The trigger must go above 0.75 to count as pressed; TickPlayerPointerHit only selects on
		/// the frame it crosses.
		/// </summary>
		private const float TRIGGER_MIN_VALUE_TO_SELECT = 0.75f;

		public PaletteToolHandler(List<PaletteToolData> paletteTools, PaintingToolsHandler paintingToolsHandler, ColorManager colorManager, GrabbableHandler grabbableHandler, HistoryManager historyManager, LocalPlayer localPlayer, List<SyncedSlotColor> syncedSlotColors, RecentColorsManager recentColorsManager, IPaintingRoomTracking tracking, PointerData leftPointer, PointerData rightPointer)
		{
			this.paletteTools = paletteTools;
			this.paintingToolsHandler = paintingToolsHandler;
			this.colorManager = colorManager;
			this.historyManager = historyManager;
			this.localPlayer = localPlayer;
			this.syncedSlotColors = syncedSlotColors;
			this.leftPointer = leftPointer;
			this.rightPointer = rightPointer;
			this.tracking = tracking;
			this.recentColorsManager = recentColorsManager;

			materialPropertyBlock = new MaterialPropertyBlock();
			int whiteColorIndex = colorManager.GetWhiteColorIndex();

			paintingToolsHandler.OnToolGrabbed += OnToolGrabbed;
            paintingToolsHandler.OnToolReleased += OnToolReleased;

            for (int i = 0; i < paletteTools.Count; i++)
            {
            	PaletteToolData paletteTool = paletteTools[i];
            	// The slot index is the list position and indexes syncedSlotColors, so that list
            	// needs at least as many entries as paletteTools.
            	paletteTool.slotIndex = i;

            	grabbableHandler.RegisterGrabbableInstance(paletteTool.grabbable);
            	// Stays off until SetActivePaletteTool, so an inactive palette can't be grabbed.
            	paletteTool.grabbable.localGrabbingEnabled = false;

            	// Makes OnPhotonSerializeView get called for this palette, with the palette passed
            	// in as the instance.
            	paletteTool.photonObservableProxy.AddHandlerTarget(this, paletteTool);

            	// The true argument includes inactive children, so colliders under disabled
            	// objects are toggled too.
            	paletteTool.colliders = paletteTool.GetComponentsInChildren<Collider>(true);
            	SetPaletteToolCollidersEnabled(paletteTool, false);
            	
            	// paletteTool is declared inside the loop, so each closure keeps its own palette;
            	// before activation activeColorSet may be null, which SetSelectedColorFrame
            	// returns on.
            	syncedSlotColors[paletteTool.slotIndex].SetNewColor += delegate (byte colorIndex)
            	{
            		SetSelectedColorFrame(paletteTool.activeColorSet, colorIndex);
				};

            	// Keyed by GameObject instance id so Tick can match a hit collider's GameObject to
            	// a button; the collider must be on the button's own GameObject.
            	paletteTool.buttonLookup = new Dictionary<int, Selectable3D>();
            	SetupPaletteToolButton(paletteTool, paletteTool.undoButton, OnUndoButtonPressed);
            	SetupPaletteToolButton(paletteTool, paletteTool.redoButton, OnRedoButtonPressed);
            	SetupPaletteToolButton(paletteTool, paletteTool.togglePaletteButton, OnTogglePalettePressed);

            	// Remembers, per held tool, the button its ray touched last frame, or null.
            	paletteTool.lastButtonPressedByTool = new Dictionary<ToolData, Selectable3D>();

            	// Maps each slot's pick collider to its slot; two slots sharing one collider would
            	// make Add throw.
            	Dictionary<Collider, PaletteToolRecentColorData> recentColorLookup = new Dictionary<Collider, PaletteToolRecentColorData>();
            	foreach (PaletteToolRecentColorData recentColorSlot in paletteTool.recentColorSlots) 
            	{
            		recentColorLookup.Add(recentColorSlot.pickCollider, recentColorSlot);
            	}

            	//cache heightPerColor and lengthPerColor
            	foreach (PaletteColorsSetData paletteColorSet in paletteTool.paletteColorSets)
            	{
            		Bounds planeColliderBounds = paletteColorSet.colorPlaneRenderer.localBounds;
            		Vector3 colorPlaneSize = planeColliderBounds.size;

            		// Cell size on the plane's local x (columns) and z (rows): a plane 4 wide and
            		// 2 deep with 8 columns and 4 rows gives 0.5 by 0.5.
            		paletteColorSet.heightPerColor = colorPlaneSize.z / paletteColorSet.colorsAmountVertical;
            		paletteColorSet.lengthPerColor = colorPlaneSize.x / paletteColorSet.colorsAmountHorizontal;
            	}

            	// Hides the recent slots until the palette is activated and paints them from the
            	// current list.
            	EnableRecentColorSlots(paletteTool, false);
            	paletteTool.recentColorLookup = recentColorLookup;
            }
		}

		private void SetupPaletteToolButton(PaletteToolData paletteTool, Selectable3D button, Action<ClickEventArgs> onButtonPressed)
		{
			button.OnClicked += onButtonPressed;
        	// Same key form Tick looks up with hitCollider.gameObject.GetInstanceID().
        	paletteTool.buttonLookup.Add(button.gameObject.GetInstanceID(), button);
		}

		private void OnToolGrabbed(ToolData grabbedTool)
		{
			if (activePaletteTool != null)
			{
				// Starts the tool's entry with no button; Add needs no entry yet for this tool,
				// and OnToolReleased or RemoveActivePaletteTool clears it.
				activePaletteTool.lastButtonPressedByTool.Add(grabbedTool, null);
			}
		}

		private void SetPaletteToolCollidersEnabled(PaletteToolData paletteTool, bool enabled)
		{
			foreach (Collider collider in paletteTool.colliders)
			{
				collider.enabled = enabled;
			}
		}

		private void OnToolReleased(ToolData releasedTool)
		{
			if (activePaletteTool != null)
			{
				// A tool grabbed while no palette tool was active has no entry until the next Tick;
				// it has no last button then.
				activePaletteTool.lastButtonPressedByTool.TryGetValue(releasedTool, out Selectable3D lastReleasedButton);
				if (lastReleasedButton != null)
				{
					PointerData pointer = getPointerForTool(releasedTool);
					lastReleasedButton.TriggerHoverExit(new HoverExitEventArgs
					{
						pointer = pointer
					});
				}
				// Dropped so the tool gets a fresh entry if grabbed again.
				activePaletteTool.lastButtonPressedByTool.Remove(releasedTool);
			}
		}
		private PointerData getPointerForTool(ToolData tool)
		{
			// Any device other than LeftHand maps to the right pointer.
			return (tool.grabDevice != RGXR_Device.LeftHand ? rightPointer : leftPointer);
		}

		private void OnTogglePalettePressed(ClickEventArgs clickEventArgs)
		{
			// Flips Small to Full; any other type, Full included, goes to Small.
			PaletteType newType = (activePaletteTool.activeColorSet.type == PaletteType.SmallPalette) ? PaletteType.FullPalette : PaletteType.SmallPalette;

			SetPaletteActiveColorSet(activePaletteTool, newType);

			tracking.OnPaintingPaletteSwitched(newType);
			
			// Saved so the next SetActivePaletteTool opens the same type.
			PlayerPrefs.SetInt(PAINTING_ROOM_PALETTE_TYPE, (int)newType);
			PlayerPrefs.Save();
		}

		private void OnRedoButtonPressed(ClickEventArgs clickEventArgs)
		{
			historyManager.Redo();

			tracking.OnPaintingUndoRedoPressed(false);
		}

		private void OnUndoButtonPressed(ClickEventArgs clickEventArgs)
		{
			historyManager.Undo();
			
			tracking.OnPaintingUndoRedoPressed(true);
		}

        public void SetActivePaletteTool(PaletteToolData paletteTool)
        {
        	// SetActivePaletteTool: the recent list is loaded before EnableRecentColorSlots paints
        	// the slots from it, and the color set is chosen before the frame is placed, since
        	// SetSelectedColorFrame reads activeColorSet.
        	activePaletteTool = paletteTool; 
        	
        	activePaletteTool.grabbable.localGrabbingEnabled = true;
        	
        	recentColorsManager.LoadRecentColors(paletteTool.recentColorSlots.Length);
			SetPaletteToolCollidersEnabled(activePaletteTool, true);

			EnableRecentColorSlots(activePaletteTool, true);
			// Falls back to the palette's defaultPalette when nothing was saved; if no color set
			// has the type, activeColorSet is left as it was.
			SetPaletteActiveColorSet(activePaletteTool, (PaletteType)PlayerPrefs.GetInt(PAINTING_ROOM_PALETTE_TYPE, (int)paletteTool.defaultPalette));
			
			// SetSelectedColorFrame returns early if this color is already framed on the set.
			SetSelectedColorFrame(activePaletteTool.activeColorSet, colorManager.GetInitialColor()); 
        }

		public void RemoveActivePaletteTool()
		{
			// RemoveActivePaletteTool needs an active palette, as every step dereferences
			// activePaletteTool; recent colors are saved before the slots are hidden.
			recentColorsManager.SaveRecentColors(); 
			
			EnableRecentColorSlots(activePaletteTool, false);
			
			activePaletteTool.RemoveOwnerChangeListener();
			activePaletteTool.grabbable.localGrabbingEnabled = false;

			SetPaletteToolCollidersEnabled(activePaletteTool, false);

			// Ends hover on each button a held tool still touches, so no button is left hovered
			// once the entries are cleared.
			foreach (KeyValuePair<ToolData, Selectable3D> pair in activePaletteTool.lastButtonPressedByTool)
			{
				if (pair.Value != null)
				{
					pair.Value.TriggerHoverExit(new HoverExitEventArgs
					{
						pointer = getPointerForTool(pair.Key)
					});
				}
			}

			activePaletteTool.lastButtonPressedByTool.Clear();
			
			activePaletteTool = null;
		}

		public void Tick()
		{
			if (activePaletteTool == null)
			{
				return;
			}

			//hover frame stuff
			PaletteColorsSetData activeColorSet = activePaletteTool.activeColorSet;

			// The press flag and hovered slot are fields of the palette, passed by ref, so edge
			// detection and hover state carry across frames for each hand.
			TickPlayerPointerHit(leftPointer.currentState, RGXR_Device.LeftHand, activeColorSet.leftPointerHover, ref activePaletteTool.didPressLeftTrigger, ref activePaletteTool.leftRecentColorHover);
			TickPlayerPointerHit(rightPointer.currentState, RGXR_Device.RightHand, activeColorSet.rightPointerHover, ref activePaletteTool.didPressRightTrigger, ref activePaletteTool.rightRecentColorHover);

			List<ToolData> heldTools = paintingToolsHandler.heldTools;
			// Each held tool casts a ray of colorPickerRaycastLength forward from its
			// raycastOrigin, testing every hit for a color cell or a button.
			for (int i = 0; i < heldTools.Count; i++)
			{
				ToolData tool = heldTools[i];
				
				PointerData pointer = getPointerForTool(tool);

				Vector3 forward = tool.raycastOrigin.forward;
				Vector3 position = tool.raycastOrigin.position;
				Ray ray = new Ray(position, forward);

				// Ends as the button this tool touches this frame, or null if none.
				Selectable3D buttonHit = null;

				int totalHits = Physics.RaycastNonAlloc(ray, raycastHits, tool.colorPickerRaycastLength, paletteToolLayerMask);

				for (int j = 0; j < totalHits; j++)
				{
					RaycastHit paletteCast = raycastHits[j];
					Collider hitCollider = paletteCast.collider;

					Vector3 hitWorldPosition = paletteCast.point;

					// Tools always use Select, so a color is picked as soon as the ray touches a
					// cell, with no trigger; haptics go to the device holding the tool.
					ColorSelectionHitResult selectionHit = EvaluateHitForColorSelection(hitCollider, hitWorldPosition, tool.grabbable.localInputDevice, ColorSelectionAction.Select, IPaintingRoomTracking.PaintingRoomSelectColorTool.ByPaintingTool);
					if (selectionHit.changedColor)
					{
						tool.OnColorPicked();
					}

					Selectable3D buttonAtColliderHit;
					// Only hits that aren't a color cell or recent slot are checked for buttons. A
					// click fires once per entry: frame 1 touches undo with a null entry, so
					// hover-enter and click fire; on frame 2 the entry is undo, so nothing
					// repeats.
					if (!selectionHit.hit && activePaletteTool.buttonLookup.TryGetValue(hitCollider.gameObject.GetInstanceID(), out buttonAtColliderHit))
			        {
			        	activePaletteTool.lastButtonPressedByTool.TryGetValue(tool, out buttonHit);
			        	if (buttonHit != buttonAtColliderHit)
			        	{
			        		buttonAtColliderHit.TriggerHoverEnter(new HoverEnterEventArgs
							{
								pointer = pointer
							});

				            buttonAtColliderHit.TriggerClick(new ClickEventArgs
				            {
				            	pointer = pointer
				            });

				            buttonHit = buttonAtColliderHit;
				        }
					}
				}

				activePaletteTool.lastButtonPressedByTool.TryGetValue(tool, out Selectable3D lastToolButtonHover);
				// The button touched last frame but not this one gets a hover-exit.
				if (lastToolButtonHover != null && lastToolButtonHover != buttonHit)
				{
					lastToolButtonHover.TriggerHoverExit(new HoverExitEventArgs
					{
						pointer = pointer
					});
				}
				// The indexer adds or replaces, so a tool grabbed while no palette was active gets
				// its entry here.
				activePaletteTool.lastButtonPressedByTool[tool] = buttonHit;
			}

			// Runs every frame; SetRecentColor skips slots whose color hasn't changed.
			TickRecentColors(activePaletteTool);
		}

		private void TickPlayerPointerHit(PointerStateInfo pointerState, RGXR_Device device, Transform colorHoverFrame, ref bool didPress, ref PaletteToolRecentColorData previousRecentColorHover)
		{
			float triggerValue = BowserXR.GetDeviceFloat(device, RGXR_Float.Trigger);

			ColorSelectionAction selectionAction = ColorSelectionAction.Hover;
			bool nowPress = (triggerValue > TRIGGER_MIN_VALUE_TO_SELECT);
			// Rising edge only: a trigger going 0.5 then 0.8 selects on the second frame, and
			// staying at 0.9 next frame only hovers.
			if (!didPress && nowPress) //new press
			{
				selectionAction = ColorSelectionAction.Select;
			}
			didPress = nowPress;

			// targetCollider may be null when the pointer hits nothing; both branches below handle
			// that.
			ColorSelectionHitResult hit = EvaluateHitForColorSelection(pointerState.targetCollider, pointerState.hitWorldPosition, device, selectionAction, IPaintingRoomTracking.PaintingRoomSelectColorTool.ByHand);
			EvaluatePointerHover(activePaletteTool.activeColorSet, hit, colorHoverFrame, ref previousRecentColorHover, device);
		}

		private ColorSelectionHitResult EvaluateHitForColorSelection(Collider hitCollider, Vector3 hitWorldPosition, RGXR_Device device, ColorSelectionAction selectionAction, IPaintingRoomTracking.PaintingRoomSelectColorTool selectionTool)
		{
			ColorSelectionHitResult hitResultInfo = new ColorSelectionHitResult
			{
				hit = false,
				changedColor = false,
				colorIndexHover = NO_COLOR,
				recentColorHover = null
			};

			// The color for this palette is read from and written to the synced entry at its slot
			// index.
			SyncedSlotColor syncedSlotColor = syncedSlotColors[activePaletteTool.slotIndex];

			// Only the active set's plane counts; a hidden set's plane collider falls through to
			// the recent-color check.
			if (hitCollider == activePaletteTool.activeColorSet.colorPlaneCollider) //color palette
			{
				//Raycast is coming from a weird position (out of the side of the tool), so instead, we're going to do something janky.
				//Get the point on the color plane that the raycast hit and convert it to local coords
				//Then get the closest point on the palette collider to that point (pseudo-collision)
				Vector3 localPointOnColorPlane = hitCollider.transform.InverseTransformPoint(hitWorldPosition);
				Bounds colliderBounds = activePaletteTool.activeColorSet.colorPlaneRenderer.localBounds;

				// Moves the clamped point to a grid origin at the plane's +x/+z corner, assuming
				// bounds centered on zero. With extents (2, _, 1), 8 columns of 0.5 and rows of
				// 0.5, local (-1.2, _, 0.3) gives (3.2, _, 0.7), column 6, row 1, cell 6 + 8*1 =
				// 14.
				Vector3 relativeClosestPoint = -colliderBounds.ClosestPoint(localPointOnColorPlane) + colliderBounds.extents; //invert and offset point from [(-halfWidthCollider, this.transform.position.z), (halfWidthCollider, this.transform.position.z)] to [(0, 0), (Bounds.size.x, Bounds.size.z)] 
				int colorIndexHit = Mathf.FloorToInt(relativeClosestPoint.x / activePaletteTool.activeColorSet.lengthPerColor) + (activePaletteTool.activeColorSet.colorsAmountHorizontal * Mathf.FloorToInt(relativeClosestPoint.z / activePaletteTool.activeColorSet.heightPerColor));

				// ColorManager turns the grid cell of this palette type into the shared color
				// index that SyncedSlotColor and GetColor use.
				byte newSelectedColor = (byte)colorManager.GetColorIndex(activePaletteTool.activeColorSet.type, colorIndexHit);

				hitResultInfo.hit = true;
				
				if (selectionAction == ColorSelectionAction.Hover)
				{
					hitResultInfo.colorIndexHover = newSelectedColor;
				} 
				else if (selectionAction == ColorSelectionAction.Select)
				{
					// Picking the color already held changes nothing: no haptics, trigger or
					// tracking event.
					if (syncedSlotColor.GetSyncedColor() != newSelectedColor)
					{
						// Invoking SetNewColor also runs the constructor's handler, which moves
						// the selected frame.
						syncedSlotColor.SetNewColor(newSelectedColor);
						hitResultInfo.changedColor = true;
						BowserXR.PlayHaptics(device, activePaletteTool.colorSelectHapticsAmplitude, activePaletteTool.colorSelectHapticsDuration);
						BowserMotherbrainTriggerHandler.OnColorSelected(activePaletteTool.transform.position);
					
						tracking.OnPaintingColorSelected(activePaletteTool.activeColorSet.type == PaletteType.SmallPalette ? IPaintingRoomTracking.PaintingRoomSelectColorSource.FromSimplePalette : IPaintingRoomTracking.PaintingRoomSelectColorSource.FromAdvancedPalette, selectionTool, colorManager.GetColor(newSelectedColor));
					}
				}
			}
			else if (hitCollider != null && activePaletteTool.recentColorLookup.TryGetValue(hitCollider, out PaletteToolRecentColorData recentColorSlot)) //"recent colors" individual hits
			{
				hitResultInfo.hit = true;
				
		    	switch (selectionAction) 
		    	{
                	case ColorSelectionAction.Hover:
                    	hitResultInfo.recentColorHover = recentColorSlot;
                    	break;
                	// changedColor stays false here, so Tick does not call OnColorPicked for a
                	// tool that picks a recent color.
                	case ColorSelectionAction.Select:
		        		{
		        			if (syncedSlotColor.GetSyncedColor() != recentColorSlot.colorIndex)
		        			{
		        				syncedSlotColor.SetNewColor(recentColorSlot.colorIndex);
								BowserXR.PlayHaptics(device, activePaletteTool.colorSelectHapticsAmplitude, activePaletteTool.colorSelectHapticsDuration);
								BowserMotherbrainTriggerHandler.OnColorSelected(activePaletteTool.transform.position);
								tracking.OnPaintingColorSelected(IPaintingRoomTracking.PaintingRoomSelectColorSource.FromRecentColor, selectionTool, colorManager.GetColor(recentColorSlot.colorIndex));
							}
						}
                    	break;
                }
            }

			return hitResultInfo;
		}

		private void EvaluatePointerHover(PaletteColorsSetData paletteColorSet, ColorSelectionHitResult newHit, Transform hoverFrame, ref PaletteToolRecentColorData hoverRecentColor, RGXR_Device device)
		{
			// Turns the hovered shared color index back into a cell of this set to place the hover
			// frame.
			int hoveredPaletteColorIndex = colorManager.GetPaletteColorIndex(paletteColorSet.type, newHit.colorIndexHover);
			if (!newHit.hit || hoveredPaletteColorIndex == NO_COLOR) //general rule of thumb; if it's not over the palette, it's not over recent colors either. the reverse isn't necessarily true.
			{
				hoverFrame.gameObject.SetActive(false);
			}
			else 
			{
				MoveHighlightFrameToPaletteColor(paletteColorSet, hoveredPaletteColorIndex, hoverFrame);

				hoverFrame.gameObject.SetActive(true);
			}

			PaletteToolRecentColorData newRecentColorHover = newHit.recentColorHover;
			// Scales change only when the hovered slot changes: the old slot goes back to scale
			// one, and the new one grows and gives a hover haptic pulse once.
			if (hoverRecentColor != newRecentColorHover) 
			{
				if (hoverRecentColor != null) 
				{
					hoverRecentColor.colorRenderer.transform.localScale = Vector3.one;
				}

				if (newRecentColorHover != null)
				{
					newRecentColorHover.colorRenderer.transform.localScale = newRecentColorHover.hoverScale;
		
					BowserXR.PlayHaptics(device, activePaletteTool.colorHoverHapticsAmplitude, activePaletteTool.colorHoverHapticsDuration);
				}
			}
			hoverRecentColor = newRecentColorHover;
		}

		private void TickRecentColors(PaletteToolData activePaletteTool)
		{
			// Copies the manager's list into slots by position; recentColorSlots needs at least
			// recentColors.Count entries.
			for(int i = 0; i < recentColorsManager.recentColors.Count; i++)
			{
				SetRecentColor(activePaletteTool.recentColorSlots[i], recentColorsManager.recentColors[i]);
			}
		}

		private void SetSelectedColorFrame(PaletteColorsSetData PaletteColorsSet, byte colorIndex)
		{
			// A hidden frame holds NO_COLOR (-1), which no byte equals, so after
			// HideSelectedColorFrame the next call always runs.
			if (PaletteColorsSet == null || colorIndex == PaletteColorsSet.selectedPaletteColor)
			{
				return;
			}

			// Colors not on this set's grid give NO_COLOR, and the frame is hidden.
			int indexInPalette = colorManager.GetPaletteColorIndex(PaletteColorsSet.type, colorIndex);

			if (indexInPalette == NO_COLOR)
			{
				HideSelectedColorFrame(PaletteColorsSet);
				return;
			}

			MoveHighlightFrameToPaletteColor(PaletteColorsSet, indexInPalette, PaletteColorsSet.selectedColorHighlight);

			PaletteColorsSet.selectedPaletteColor = colorIndex;
			PaletteColorsSet.selectedColorHighlight.gameObject.SetActive(true);
		}

		private void MoveHighlightFrameToPaletteColor(PaletteColorsSetData paletteTool, int indexInPalette, Transform frame) 
		{
			Bounds colorPlaneBounds = paletteTool.colorPlaneRenderer.localBounds;
			
			// The inverse of the hit math: cell 14 with 8 columns is column 6, row 1, an offset of
			// (3, 0, 0.5) with 0.5 cells; with extents (2, h, 1) the frame goes to (-1, h, 0.5),
			// that cell's corner nearest +x/+z, on top of the bounds.
			float xIndexOffset = (indexInPalette % paletteTool.colorsAmountHorizontal) * paletteTool.lengthPerColor;
			float zIndexOffset = (indexInPalette / paletteTool.colorsAmountHorizontal) * paletteTool.heightPerColor;
			Vector3 highlightLocalPosition = new Vector3(xIndexOffset, 0f, zIndexOffset);

			frame.localPosition = colorPlaneBounds.extents - highlightLocalPosition;
		}
		private void HideSelectedColorFrame(PaletteColorsSetData paletteTool)
		{
			// Reset so the next SetSelectedColorFrame call runs.
			paletteTool.selectedPaletteColor = NO_COLOR;
			paletteTool.selectedColorHighlight.gameObject.SetActive(false);
		}

		private void SetRecentColor(PaletteToolRecentColorData recentColorSlot, byte colorIndex)
		{
			// Skips unchanged slots so per-frame calls from Tick don't rewrite the property block.
			if (recentColorSlot.colorIndex == colorIndex) 
			{
				return;
			}
			recentColorSlot.colorIndex = colorIndex;

			// Reading the block first keeps other per-renderer overrides; only _Tint is replaced.
			recentColorSlot.colorRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetColor("_Tint", colorManager.GetColor(colorIndex));
			recentColorSlot.colorRenderer.SetPropertyBlock(materialPropertyBlock);
		}

		private void SetPaletteActiveColorSet(PaletteToolData paletteTool, PaletteType paletteType)
        {  
			// Asking for the current type does nothing; otherwise the set of that type is shown
			// and made active, and every other set is hidden with its selected frame cleared.
			if(paletteTool.activeColorSet != null && paletteType == paletteTool.activeColorSet.type)
			{
				return;
			}

			foreach (PaletteColorsSetData paletteColorSet in paletteTool.paletteColorSets)
			{
				if (paletteType == paletteColorSet.type)
				{
					paletteTool.activeColorSet = paletteColorSet;
					paletteColorSet.colorPlaneObject.SetActive(true);
				}
				else
				{
					HideSelectedColorFrame(paletteColorSet);
					paletteColorSet.colorPlaneObject.SetActive(false);
				}
			}
		}

		private void EnableRecentColorSlots(PaletteToolData paletteTool, bool enabled)
		{
			foreach (PaletteToolRecentColorData recentColorSlot in paletteTool.recentColorSlots)
			{
				recentColorSlot.gameObject.SetActive(enabled);
			}

			TickRecentColors(paletteTool); //refreshes the colors!
		}

		public void Stop()
		{
			// Unregisters this handler from each palette's Photon proxy, undoing the constructor's
			// AddHandlerTarget.
			foreach (PaletteToolData paletteTool in paletteTools)
			{
				paletteTool.photonObservableProxy.RemoveHandlerTarget(this, paletteTool);
			}
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
        	// The writing side sends the active type as an int, or FullPalette when the palette or
        	// its set is null; the reading side applies it with SetPaletteActiveColorSet but
        	// doesn't save it to PlayerPrefs.
        	PaletteToolData paletteTool = (PaletteToolData)instance;
        	PaletteType type;
          	if (stream.IsWriting)
          	{
          		type = paletteTool?.activeColorSet?.type ?? PaletteType.FullPalette;
          		stream.SendNext((int)type);
          	}
          	else
          	{
          		type = (PaletteType)(int)stream.ReceiveNext();
          		SetPaletteActiveColorSet(paletteTool, type);
          	}
        }

        /// <summary>
        /// Hover only reports what is under the pointer; Select writes a new color to the synced
        /// slot.
        /// </summary>
        private enum ColorSelectionAction
        {
        	Hover,
        	Select
        }

    	/// <summary>
    	/// hit is true over the active plane or a recent slot; colorIndexHover holds a shared color
    	/// index only on a plane hover, else NO_COLOR; changedColor is set only by a plane Select
    	/// that changed the color.
    	/// </summary>
    	private struct ColorSelectionHitResult 
        {
        	public bool hit;
        	public bool changedColor;
        	public int colorIndexHover;
        	public PaletteToolRecentColorData recentColorHover;
        }
	}
}
