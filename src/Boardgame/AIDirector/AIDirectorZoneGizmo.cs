/*
 * Draws editor gizmos for the AI director's spawn zones, using the zones and board model last
 * passed to UpdateSpawnZones. Each zone gets a wire box coloured by discovery and spent budget,
 * with a small solid cube above it coloured by its tag. Clear drops the zones, so nothing is drawn
 * until the next update.
 */
using System;
using UnityEngine;
using Random = System.Random;

namespace Boardgame.AIDirector
{
	public class AIDirectorZoneGizmo : MonoBehaviour
	{
		private SpawnZone[] spawnZones = null;
		private BoardModel boardModel;
		
		public void UpdateSpawnZones(SpawnZone[] newSpawnZones, BoardModel boardModel)
		{
			this.spawnZones = newSpawnZones;
			this.boardModel = boardModel;
		}
		
		public void Clear()
		{
			this.spawnZones = null;
		}

		/// <summary>
		/// Unity gizmo callback. It draws nothing until zones are set and the board model has a
		/// tile set, and it returns at the first null zone or zone without a Zone.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (spawnZones == null)
			{
				return;
			}

			if (boardModel == null || boardModel.tileSet == null)
			{
				return;
			}

			for (int i = 0; i < spawnZones.Length; i++)
			{
				SpawnZone spawnZone = spawnZones[i];

				if (spawnZone == null || spawnZone.Zone == null)
				{
					return;
				}

				Data.TileRect tileRect = spawnZone.TileRect;

				Vector3 worldCenter = tileRect.GetWorldCenter(boardModel);

				// Magenta marks an undiscovered zone. Once discovered, grey means no budget spent,
				// yellow 1 to 20 and red above 20, so a spent budget of 25 draws red.
				Color color = Color.magenta;

				if (spawnZone.Discovered)
				{
					if (spawnZone.SpentSpawnBudget > 0)
					{
						color = Color.yellow;

						if (spawnZone.SpentSpawnBudget > 20)
						{
							color = Color.red;
						}
					}
					else
					{
						color = Color.grey;
					}
				}

				Gizmos.color = color;

				float height = 2;
				
				var size = tileRect.Size;
				// The box is 2 units tall and is lifted by half its height, so its base sits at
				// the zone centre instead of straddling it.
				Gizmos.DrawWireCube(worldCenter + new Vector3(0, height / 2f, 0), new Vector3(size.x, height, size.y));

				// Draw spawn zone tags
				{
					if (spawnZone.spawnZoneTag == SpawnZoneTag.Normal)
					{
						Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
					}
					else if (spawnZone.spawnZoneTag == SpawnZoneTag.Zone1)
					{
						Gizmos.color = new Color(0.25f, 0.95f, 0.31f, 0.5f);
					}
					else if (spawnZone.spawnZoneTag == SpawnZoneTag.Zone2)
					{
						Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.75f);
					}
					else if (spawnZone.spawnZoneTag == SpawnZoneTag.Zone2_Inner)
					{
						Gizmos.color = new Color(0f, 0.0f, 0.0f, 0.75f);
					}
					else if (spawnZone.spawnZoneTag == SpawnZoneTag.Zone2_OuterRing)
					{
						Gizmos.color = new Color(0.25f, 0.25f, 0.95f, 0.5f);
					}
					else if (spawnZone.spawnZoneTag == 0) // 0 is assigned to anything that is unset
					{
						Gizmos.color = new Color(0.0f, 0f, 1f, 1.0f);
					}

					float cubeSize = 0.5f;
					// A centre at height 2.25 puts the 0.5 cube directly on top of the wire box,
					// spanning heights 2 to 2.5.
					float cubeHeight = height + cubeSize / 2.0f;
					
					Gizmos.DrawCube(worldCenter + new Vector3(0, cubeHeight, 0), new Vector3(cubeSize, cubeSize, cubeSize));

					Gizmos.color = color;
				}

				GUIStyle width = new GUIStyle();
				width.normal.textColor = color;
				width.fontStyle = FontStyle.Normal;
				width.alignment = TextAnchor.LowerCenter;
			}
		}
	}
}
