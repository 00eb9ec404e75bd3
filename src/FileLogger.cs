/*
 * Writes per-round spawn statistics as comma-separated rows to a timestamped CSV file and, when
 * enabled in config, also hands each row to a SheetsLogger for upload. The constructor fixes the
 * file path and decides once whether sheet posting is on. RoundLogger_WriteCSVFileHeader and
 * RoundLogger_WriteCSVFileRow then build the same 16 columns in the same order and append one line
 * per call. The header must be written first for the columns to be labelled, and every row must
 * keep the header's order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataKeys;
using UnityEngine;

public class FileLogger
{
    StreamWriter stream;
    string       filePath;

    string           streamCSVText;
    BoardPieceId[]   allValidBoardPieceIds;

    bool postToGooleSheets;

    SheetsLogger sheetsLogger;

    public FileLogger(string filePrefix)
    {
        // Without a directory in filePrefix, the path is relative to the working directory.
        // Because the timestamp has one-second resolution, two loggers created in the same second
        // with the same prefix append to one file.
        filePath = filePrefix + "-Log-" + DateTime.Now.ToString("MM-dd-yyyy--HH-mm-ss") + ".csv";

        // The config value is read once here. Changing it later has no effect on this logger, and
        // the SheetsLogger GameObject exists only if the value was true at this point.
        if (AlmeTo.Config.Bool("AiDirectior-PostToGoogleSheets", false))
        {
            postToGooleSheets = true;
            sheetsLogger = SheetsLogger.SpawnSheetsLogger();
        }
    }

    public void PostDataRowToGoogleSheet()
    {
    }

    public void ZoneLogger_WriteCSVFileHeader()
    {
        List<string> headerLine = new List<string>();
        headerLine.Add("Zone Name");
        headerLine.Add("Initial Budget");
        headerLine.Add("Spent Budget");
        headerLine.Add("Leftover Budget");
        headerLine.Add("PacingPattern");
    }

    public void ZoneLogger_WriteCSVFileRow()
    {
        
    }
    
    /// <summary>
    /// Each call appends one more line, so a second call writes the header again. AppendAllText
    /// creates the file on first use.
    /// </summary>
    public void RoundLogger_WriteCSVFileHeader(BoardPieceId[] allValidBoardPieceIds)
    {
        List<string> headerLine = new List<string>();
        headerLine.Add("Level");
        headerLine.Add("Round");
        headerLine.Add("NoPlayers");
        headerLine.Add("AVGHealth");
        headerLine.Add("NoKnockedOutPlayers");
        headerLine.Add("SpawnBudget");
        headerLine.Add("SpentSpawnBudget");
        headerLine.Add("EnemiesSpawned");
        headerLine.Add("HasSpikeTriggered");
        headerLine.Add("DebugOutput");
        headerLine.Add("VisibleZones");
        headerLine.Add("TriggeredZones");
        headerLine.Add("EnemiesOnBoard");
        headerLine.Add("PowerIndexOnboard");
        headerLine.Add("SurpriseAttacks");
        headerLine.Add("SurpriseBudget");
        // The sheet receives the raw column values, one field per value, before the CSV join.
        if (postToGooleSheets)
        {
            sheetsLogger.PostDataToSheet(headerLine);
        }

        // Joins the names with commas and no trailing comma, giving "Level,Round,..."; none of the
        // names contain commas, so no quoting is needed.
        string csvPrintout = "";
        for (int i = 0; i < headerLine.Count; i++)
        {
            if (i < headerLine.Count - 1)
            {
                csvPrintout += headerLine[i] + ",";
            }
            else
            {
                csvPrintout += headerLine[i];
            }
        }
        streamCSVText += csvPrintout;
        File.AppendAllText(filePath, csvPrintout + "\n");
    }

    /// <summary>
    /// Arguments map one-to-one onto the header columns in the same order. Values are written
    /// unquoted, so RoundDebugOutput must contain no commas or line breaks or the row will not line
    /// up with the header. Booleans are written as True or False.
    /// </summary>
    public void RoundLogger_WriteCSVFileRow(int Level, int Round, int NoPlayers,  float AVGHealth, int NoKnockedOutPlayers,
        int SpawnBudget, int spentSpawnBudget, int spawnedEnemies, bool hasSpikeTriggered, string RoundDebugOutput,
        int VisibleZones, int TriggeredZones, int EnemiesOnBoard, int PowerIndexOnboard, int SurpriseAttacks, int SurpriseBudget
        ) 
    {
        List<string> Line = new List<string>();
        Line.Add(Level.ToString());
        Line.Add(Round.ToString());
        Line.Add(NoPlayers.ToString());
        Line.Add(AVGHealth.ToString());
        Line.Add(NoKnockedOutPlayers.ToString());
        Line.Add(SpawnBudget.ToString());
        Line.Add(spentSpawnBudget.ToString());
        Line.Add(spawnedEnemies.ToString());
        Line.Add(hasSpikeTriggered.ToString());
        Line.Add(RoundDebugOutput);
        Line.Add(VisibleZones.ToString());
        Line.Add(TriggeredZones.ToString());
        Line.Add(EnemiesOnBoard.ToString());
        Line.Add(PowerIndexOnboard.ToString());
        Line.Add(SurpriseAttacks.ToString());
        Line.Add(SurpriseBudget.ToString());
        if (postToGooleSheets)
        {
            sheetsLogger.PostDataToSheet(Line);
        }

        string csvPrintout = "";
        for (int i = 0; i < Line.Count; i++)
        {
            if (i < Line.Count - 1)
            {
                csvPrintout += Line[i] + ",";
            }
            else
            {
                csvPrintout += Line[i];
            }
        }
        streamCSVText += csvPrintout;
        File.AppendAllText(filePath, csvPrintout + "\n");
    }
}
