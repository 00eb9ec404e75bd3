/*
 * Strategies that pick which board cells to hint on each round once the arena starts to shrink,
 * advancing numSteps columns, rows, diagonals or rings per round from one side of the board. Each
 * subclass turns the offset currentRound - limitArenaStartRound into a band of cells. It returns
 * an empty list before the start round and once the band has run off the board. No state is kept
 * between calls apart from numSteps, so any round can be asked in any order.
 * LimitArenaPatternTopRightToBotLeft reuses LimitArenaPatternBotLeftToTopRight and mirrors its
 * cells.
 */
using System.Collections.Generic;
using Boardgame.Data;
using UnityEngine;

public abstract class LimitArenaPattern
{
    /// <summary>
    /// How many columns, rows, diagonals or rings the band covers each round.
    /// </summary>
    protected int numSteps;

    public LimitArenaPattern(int numSteps)
    {
        this.numSteps = numSteps;
    }

    public abstract List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound);
}
public class LimitArenaPatternLeftToRight : LimitArenaPattern
{
    public LimitArenaPatternLeftToRight(int numSteps) : base (numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int width = boardSize.x;
        int height = boardSize.y;

        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        // Offset 0 covers columns 0 to numSteps-1; with numSteps 2 and width 7, offset 3 gives
        // startX 6 and only column 6, and offset 4 gives nothing.
        int startX = relativeRound * numSteps;

        for (int x = startX; x < startX + numSteps && x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                positions.Add(new IntPoint2D(x, y));
            }
        }

        return positions;
    }
}

public class LimitArenaPatternRightToLeft : LimitArenaPattern
{
    public LimitArenaPatternRightToLeft(int numSteps) : base (numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int width = boardSize.x;
        int height = boardSize.y;

        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        // Mirrors the left-to-right band: with width 7 and numSteps 2, offset 1 gives startX 4 and
        // columns 4 and 3.
        int startX = width - 1 - relativeRound * numSteps;

        for (int x = startX; x > startX - numSteps && x >= 0; x--)
        {
            for (int y = 0; y < height; y++)
            {
                positions.Add(new IntPoint2D(x, y));
            }
        }

        return positions;
    }
}

public class LimitArenaPatternTopToBot : LimitArenaPattern
{
    public LimitArenaPatternTopToBot(int numSteps) : base(numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boarsSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int width = boarsSize.x;
        int height = boarsSize.y;

        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        // Bands start at the highest y and move toward 0; height 6 with numSteps 2 gives rows 5
        // and 4, then 3 and 2, then 1 and 0.
        int startY = height - 1 - relativeRound * numSteps;

        for (int y = startY; y > startY - numSteps && y >= 0; y--)
        {
            for (int x = 0; x < width; x++)
            {
                positions.Add(new IntPoint2D(x, y));
            }
        }

        return positions;
    }
}

public class LimitArenaPatternBotToTop : LimitArenaPattern
{
    public LimitArenaPatternBotToTop(int numSteps) : base(numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int width = boardSize.x;
        int height = boardSize.y;

        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        // Bands start at row 0 and move toward height - 1.
        int startY = relativeRound * numSteps;

        for (int y = startY; y < startY + numSteps && y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                positions.Add(new IntPoint2D(x, y));
            }
        }

        return positions;
    }
}

public class LimitArenaPatternBotLeftToTopRight : LimitArenaPattern
{
    public LimitArenaPatternBotLeftToTopRight(int numSteps) : base(numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int width = boardSize.x;
        int height = boardSize.y;

        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        // 0 1 2 3 4 5 6
        // 1 2 3 4 5 6 7
        // 2 3 4 5 6 7 8
        // 3 4 5 6 7 8 9
        // 4 5 6 7 8 9 10
        // 5 6 7 8 9 10 11
        
        // starting at 0 1 2 3 4 5 6
        // 1 end at 0 1 2 3 4 5 6
        // 2 end at 1 2 3 4 5 6 7
        // 3 end at 2 3 4 5 6 7 8
        // 4 end at 3 4 5 6 7 8 9
        // 5 end at 4 5 6 7 8 9 10
        // 5 end at 5 6 7 8 9 10 11
        int startDiag = relativeRound * numSteps;

        // Diagonal i holds the cells where x + y == i; a 7 by 6 board has 7 + 6 - 1 = 12 of them,
        // numbered 0 to 11, so later rounds return nothing.
        for (int i = startDiag; i < startDiag + numSteps && i < width + height - 1; i++)
        {
            int startY = 0;
            int startX = i;
            if (i > width - 1)
            {
                startX = width - 1;
                // For width 7 and i 8 this starts at column 6, row 8 - 6 = 2.
                startY = i - (width - 1);
            }

            // Walks each diagonal down and to the left until it leaves the board; on a 7 by 6
            // board diagonal 3 gives (3,0), (2,1), (1,2), (0,3).
            for (int y = startY, x = startX; x >=0 && y < height; x--, y++)
            {
                positions.Add(new IntPoint2D(x, y));
            }
        }

        return positions;
    }
}

public class LimitArenaPatternTopRightToBotLeft : LimitArenaPattern
{
    public LimitArenaPatternTopRightToBotLeft(int numSteps) : base(numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        // Computes the bottom-left band for the same round, then reflects it.
        var pLeftBot = new LimitArenaPatternBotLeftToTopRight(numSteps);
        var pattern = pLeftBot.GetNewHintPositions(boardSize, limitArenaStartRound, currentRound);

        int width = boardSize.x;
        int height = boardSize.y;

        for (int i = 0; i < pattern.Count; i++)
        {
            var intPoint = pattern[i];
            // Reflects through the board centre, (x, y) to (width-1-x, height-1-y), so on a 7 by 6
            // board the first band starts at (6,5) instead of (0,0); the changed point is written
            // back into the list.
            intPoint.x = width - 1 - intPoint.x;
            intPoint.y = height - 1 - intPoint.y;
            pattern[i] = intPoint;
        }

        return pattern;
    }
}

//Doesn't work for boards where width != height
public class LimitArenaPatternEdgeToCenter : LimitArenaPattern
{
    public LimitArenaPatternEdgeToCenter(int numSteps) : base(numSteps) { }

    public override List<IntPoint2D> GetNewHintPositions(IntPoint2D boardSize, int limitArenaStartRound, int currentRound)
    {
        var positions = new List<IntPoint2D>();
        int relativeRound = currentRound - limitArenaStartRound;

        if (relativeRound < 0)
        {
            return positions;
        }

        int width = boardSize.x;
        for (int steps = 0; steps < numSteps; steps++)
        {
            // Ring index k = offset * numSteps + steps; ring k spans k to width-1-k on both axes,
            // and the two row values also serve as the left and right columns. Only boardSize.x is
            // read.
            int topYVal = (relativeRound * numSteps) + steps;
            int botYVal = (width - 1) - ((relativeRound * numSteps) + steps);
            // Add the top side.
            for (int x = topYVal; x <= botYVal; x++)
            {
                // Width 5 and k 1 add rows 1 and 3 for x 1 to 3; k 2 gives topYVal == botYVal ==
                // 2, so the single centre cell is added once. Once k passes the centre, both loops
                // are empty.
                IntPoint2D p1 = new IntPoint2D(x, topYVal);
                IntPoint2D p2 = new IntPoint2D(x, botYVal);
                
                // If the two points are identical we only need to add one of the hits.
                if (p1 == p2)
                {
                    positions.Add(p1);
                }
                else
                {
                    // If they are not identical, we need to add both hits.
                    positions.Add(p1);
                    positions.Add(p2);
                }
            }

            // Add the left and right sided hints.
            for (int y = topYVal + 1; y <= botYVal - 1; y++)
            {
                // The side loop skips rows topYVal and botYVal, which the row loop already added,
                // so ring 1 of a 5-wide board adds only (1,2) and (3,2) here, 8 cells in all.
                IntPoint2D p1 = new IntPoint2D(topYVal, y);
                IntPoint2D p2 = new IntPoint2D(botYVal, y);
                positions.Add(p1);
                positions.Add(p2);
            }
        }
        return positions;
    }
}
