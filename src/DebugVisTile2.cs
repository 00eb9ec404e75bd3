/*
 * Debug component that fills a grid of Temp cells in square rings around a viewer tile, tagging
 * each ring cell with its coordinates and a colour for its side.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;

public class DebugVisTile2 : MonoBehaviour
{
    public LevelConfig levelConfig;

    
    
    TileSet tileSet;
    float lastTimeCheck;

    struct Temp
    {
        public byte x, y;
        public byte pointsX, pointsY;
        public byte dist;
        public Color col;
    }


    private Temp[,] visMap;

    private IntPoint2D lastTile;
    
    
    /// <summary>
    /// For each ring distance x from 1 to dist-1, writes the top row (red) and bottom row (blue)
    /// across columns viewerX-x..viewerX+x, then the left (yellow) and right (green) columns. The
    /// map is indexed [row y, column x]. Cells off the grid are skipped, and the viewer cell itself
    /// is never written.
    /// </summary>
    void CalcVisMap(int viewerX, int viewerY, int dist, ref Temp[,] map)
    {
        for (int x = 1; x < dist; x++)
        {
            int x1 = viewerX - x;
            int x2 = viewerX + x;
            int y1 = viewerY - x;
            int y2 = viewerY + x;
            int mapXsize = map.GetLength(0);
            int mapYsize = map.GetLength(1);
            for (int i = x1; i <= x2; i++)
            {
                if (i >= 0 && i < mapYsize && y1 >= 0 && y1 < mapXsize)
                {
                    map[y1, i].x = (byte)i;
                    map[y1, i].y = (byte)y1;
                    map[y1, i].col =Color.red;
                }

                if (i >= 0 && i < mapYsize && y2 >= 0 && y2 < mapXsize)
                {
                    map[y2, i].x = (byte) i;
                    map[y2, i].y = (byte) y2;
                    map[y2, i].col = Color.blue;

                }
            }

            // Narrows the column range to leave out the corners the rows already wrote. For viewer
            // (5,5) and x=1, rows 4 and 6 cover columns 4..6, then columns 4 and 6 get only row 5.
            y1++;
            y2--;
            
            for (int i = y1; i <= y2; i++)
            {
                if(i>=0 && i<mapXsize && x1>= 0 && x1<mapYsize)
                {
                    map[i,x1].x = (byte)x1;
                    map[i,x1].y = (byte)i;
                    map[i, x1].col = Color.yellow;

                }
                
                if(i>=0 && i<mapXsize && x2>= 0 && x2<mapYsize)
                {
                    map[i,x2].x = (byte)x2;
                    map[i,x2].y = (byte)i;
                    map[i, x2].col = Color.green;
                }
            }
        }
    }
    
    private void OnDrawGizmos()
    {
        
        
    }
}
