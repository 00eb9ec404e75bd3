/*
 * Records gameplay telemetry events for the Bowser space and recovers session durations that a
 * crash would otherwise lose. Most methods build one event through Track, which tags it with a
 * per-instance session ID, add parameters, and submit it. When Bowser launches or a room is
 * joined, the start time is written to PlayerPrefs, and Tick rewrites last-ping timestamps every
 * two seconds as it counts down by Time.deltaTime. A clean close or room leave deletes these keys.
 * If they still exist when the next instance is constructed, the gap between start and last ping
 * is reported as recovered time.
 */
using UnityEngine;
using Bowser;
using Fidelity.Telemetry;
using Bowser.RetroBox;
using Bowser.Core;
using Bowser.PhotoCamera;
using Bowser.PaintingRoom;
using Bowser.EmoteWheel;
using Bowser.SeatSystem;
using Bowser.NeoRetroBox;
using System.Collections.Generic;
using Boardgame.Networking;
using static Bowser.ArcheryMinigame;
using Photon.Pun;
using Photon.Realtime;
using System;
using Bowser.GameIntegration;

namespace Bowser.GameIntegration
{
  public class MotherbrainBowserTracking : RetroBox.IRetroBoxTracking, NeoRetroBox.IRetroBoxTracking, IBlockTracking, IBoomboxTracking, IBowserRoomTracking, IEmoteSpawnerTracking, IGrabbableTracking, IMotherbrainGroupLaunchTracking, IPaintingRoomTracking, IPhotoCameraTracking, ISeatTracking
  {
    /// <summary>
    /// Interval in seconds between PlayerPrefs pings, which bounds how much time a crash can drop
    /// from a recovered duration.
    /// </summary>
    const float TRACKINGPING_DURATION = 2f;

    /// <summary>
    /// The launch and join keys hold realtimeSinceStartup at start, and the lastping keys hold the
    /// latest ping from the same run. CheckRecoveredTime reads and deletes each start and ping
    /// pair, and a clean close or leave also deletes them.
    /// </summary>
    const string PPKEY_BOWSER_LAUNCHED = "bowser_tracking_launch";
    const string PPKEY_BOWSER_LASTPING = "bowser_tracking_lastping";
    const string PPKEY_BOWSER_ROOM_JOINED = "bowser_tracking__join";
    const string PPKEY_BOWSER_ROOM_LASTPING = "bowser_tracking_room_lastping";

    /// <summary>
    /// sessionID is attached to every event built by Track. The two start times are
    /// realtimeSinceStartup values that are subtracted when Bowser closes or the room is left.
    /// </summary>
    public class SessionData
    {
      public string sessionID;
      public float secondBowserStarted;
      public float secondPlayerJoinedRoom;
    }
    SessionData session;
    /// <summary>
    /// Starts at zero so the first Tick pings at once.
    /// </summary>
    float trackingPingTimer = 0f;

    public MotherbrainBowserTracking()
    {
      session = new SessionData();
      // A fresh GUID for each instance, so events from separate runs carry different session IDs.
      session.sessionID = Guid.NewGuid().ToString();

      // SimpleTracking is started here only when running inside the editor.
      if (Application.isEditor)
      {
        var settings = new SimpleTracking.Settings();
        settings.platform = "WindowsEditor";
        settings.productName = "motherbrain";
        SimpleTracking.Start(settings);
      }

      // It is possible that the game crashed, and we apparently were in bowser when that happened, so use
      // data from playerprefs to capture the event
      CheckRecoveredTimeInBowser();
      // Both checks run before this run's OnBowserLaunched or OnJoinedRoom can overwrite the start
      // keys left by a previous run.
      CheckRecoveredTimeInRoom();
    }

    public void Tick(bool inOnlineRoom)
    {
      trackingPingTimer -= Time.deltaTime;
      if (trackingPingTimer <= 0f)
      {
        // The room ping is only advanced while in an online room, so a recovered room duration
        // ends at the last ping taken in the room.
        if (inOnlineRoom)
          PingBowserAndRoom(); // bowser and room
        else
          PingBowser(); // bowser only so that if the app crashes we can recover this time as well
        // Adding the interval to the possibly negative timer keeps the cadence instead of
        // restarting it. For example, a timer at -0.1 after a frame becomes 1.9, so the next ping
        // comes 1.9 seconds later.
        trackingPingTimer += TRACKINGPING_DURATION;
      }
    }

    public void PingBowser()
    {
      // Save runs on every ping so the timestamp reaches disk even if the process dies before
      // PlayerPrefs would otherwise be flushed.
      PlayerPrefs.SetFloat(PPKEY_BOWSER_LASTPING, Time.realtimeSinceStartup);
      PlayerPrefs.Save();
    }

    public void PingBowserAndRoom()
    {
      // Both keys get one shared timestamp.
      float now = Time.realtimeSinceStartup;
      PlayerPrefs.SetFloat(PPKEY_BOWSER_LASTPING, now);
      PlayerPrefs.SetFloat(PPKEY_BOWSER_ROOM_LASTPING, now);
      PlayerPrefs.Save();
    }

    public void OnArrowHitScoreboard(BowColor color, int baseScore, int multiplier)
    {
      Track("bowser_arrow_hit_scoreboard")
        .AddParameter("bow_color", color.ToString())
        .AddParameter("base_score", baseScore)
        .AddParameter("multiplier", multiplier)
        .Submit();
    }

    public void OnClothingMaterialChanged(int index)
    {
      Track("bowser_clothing_material_changed")
        .AddParameter("material_index", index)
        .Submit();
    }

    public void OnClothingColorChanged(int index)
    {
      Track("bowser_clothing_color_changed")
        .AddParameter("color_index", index)
        .Submit();
    }

    public void OnBodyChanged(int index)
    {
      Track("bowser_body_changed")
        .AddParameter("body_index", index)
        .Submit();
    }

    /// <summary>
    /// Every event built here carries session_id. Callers chain their own parameters and must call
    /// Submit.
    /// </summary>
    Tracking.TrackingEvent Track(string eventName)
    {
      return Tracking.Track(eventName)
        .AddParameter("session_id", session.sessionID);
    }

    void CheckRecoveredTime(string ppkeyStart, string ppkeyPing, string event_name, string parameter_name)
    {
      // Runs only when a start key survived from an earlier run, meaning Bowser or the room was
      // not closed cleanly. For example, a start of 100 and a last ping of 160 report 60 seconds,
      // and a start with no ping reports 1. Both keys are deleted and saved before submitting, so
      // a lost session is reported only once.
      if (PlayerPrefs.HasKey(ppkeyStart))
      {
        float recoveredTime = 1;
        if (PlayerPrefs.HasKey(ppkeyPing))
        {
          float start = PlayerPrefs.GetFloat(ppkeyStart);
          recoveredTime = PlayerPrefs.GetFloat(ppkeyPing) - start;
          PlayerPrefs.DeleteKey(ppkeyPing);
        }
        PlayerPrefs.DeleteKey(ppkeyStart);
        PlayerPrefs.Save();
        Track(event_name)
          .AddParameter(parameter_name, Mathf.RoundToInt(recoveredTime))
          .Submit();
      }
    }

    void CheckRecoveredTimeInBowser()
    {
      CheckRecoveredTime(PPKEY_BOWSER_LAUNCHED, PPKEY_BOWSER_LASTPING, "bowser_recovereddata_time_in_bowser", "seconds_in_bowser");
    }

    void CheckRecoveredTimeInRoom()
    {
      CheckRecoveredTime(PPKEY_BOWSER_ROOM_JOINED, PPKEY_BOWSER_ROOM_LASTPING, "bowser_recovereddata_time_in_room", "seconds_in_room");
    }

    public void TrackBookGrabbed(BookId bookId)
    {
      Track("book_grab")
        .AddParameter("id", bookId.ToString())
        .Submit();
    }

    public void TrackBookDropped(BookId bookId, int finalPage)
    {
      Track("book_drop")
        .AddParameter("id", bookId.ToString())
        .AddParameter("finalPage", finalPage)
        .Submit();
    }

    public void TrackGoingToChangingRoom()
    {
      Track("bowser_enter_changing_room").Submit();
    }

    public void TrackLeavingChangingRoom()
    {
      Track("bowser_leave_changing_room").Submit();
    }

    /// <summary>
    /// Forwards a name and value dictionary as one event. Matching is on the exact runtime type, so
    /// only int, float, double, string and bool are added. A long or an enum is logged as an error
    /// and skipped, and the event is still submitted. Each value must be non-null because GetType
    /// is called on it. A null dictionary submits the event with only session_id.
    /// </summary>
    public void TrackRetroBox(string eventName, Dictionary<string, object> parameters)
    {
      Tracking.TrackingEvent trackingEvent = Track(eventName);

      if (parameters != null)
      {
        foreach (var parameterEntry in parameters)
        {
          var parameterKey = parameterEntry.Key;
          Type parameterType = parameterEntry.Value.GetType();

          if (parameterType == typeof(int))
          {
            trackingEvent.AddParameter(parameterKey, (int) parameterEntry.Value);
          }
          else if (parameterType == typeof(float))
          {
            trackingEvent.AddParameter(parameterKey, (float) parameterEntry.Value);
          }
          else if (parameterType == typeof(double))
          {
            trackingEvent.AddParameter(parameterKey, (double) parameterEntry.Value);
          }
          else if (parameterType == typeof(string))
          {
            trackingEvent.AddParameter(parameterKey, (string) parameterEntry.Value);
          }
          else if (parameterType == typeof(bool))
          {
            trackingEvent.AddParameter(parameterKey, (bool) parameterEntry.Value);
          }
          else
          {
            Debug.LogError($"Unknown parameter type submitted for tracking. Parameter name='{parameterKey}', type={parameterType}, value='{parameterEntry.Value}'");
          }
        }    
      }
      
      trackingEvent.Submit();
    }

    public void OnRelinquishSlotPressed()
    {
      Track("bowser_painting_relinquish_pressed").Submit();
    }

    void IBlockTracking.OnBlockedPlayer(bool blocked)
    {
      Track("bowser_blocked_player")
        .AddParameter("blocked", blocked)
        .Submit();
    }

    public void TrackBoomboxCassetteGrabbed(string cassetteTrack)
    {
      Track("bowser_boombox_cassette_grabbed")
        .AddParameter("cassetteTrack", cassetteTrack)
        .Submit();
    }

    public void TrackBoomboxCassetteInserted(string cassetteTrack)
    {
      Track("bowser_boombox_cassette_inserted")
        .AddParameter("cassetteTrack", cassetteTrack)
        .Submit();
    }

    public void TrackBoomboxCassettePlayed(string cassetteTrack)
    {
      Track("bowser_boombox_cassette_played")
        .AddParameter("cassetteTrack", cassetteTrack)
        .Submit();
    }

    public void TrackBoomboxCassetteEjected(string cassetteTrack, float percentagePlayed)
    {
      Track("bowser_boombox_cassette_ejected")
        .AddParameter("cassetteTrack", cassetteTrack)
        .AddParameter("percentagePlayed", percentagePlayed)
        .Submit();
    }

    public void TrackBoomboxCassettePlayedToTheEnd(string cassetteTrack)
    {
      Track("bowser_boombox_cassette_played_to_the_end")
        .AddParameter("cassetteTrack", cassetteTrack)
        .Submit();
    }

    /// <summary>
    /// Stores the launch time in the session and in PlayerPrefs. It stays there until
    /// OnBowserClosed deletes it or the next constructor recovers it.
    /// </summary>
    void IBowserRoomTracking.OnBowserLaunched()
    {
      session.secondBowserStarted = Time.realtimeSinceStartup;

      // save time so we can track in case of game crash
      PlayerPrefs.SetFloat(PPKEY_BOWSER_LAUNCHED, session.secondBowserStarted);
      PlayerPrefs.Save();

      Track("bowser_launched").Submit();
    }

    void IBowserRoomTracking.OnBowserClosed(IBowserRoomTracking.ExitReason exitReason)
    {
      // Removing the launch and ping keys marks a clean exit, so the next run reports nothing as
      // recovered.
      if (PlayerPrefs.HasKey(PPKEY_BOWSER_LAUNCHED))
      {
        PlayerPrefs.DeleteKey(PPKEY_BOWSER_LAUNCHED);
      }
      if (PlayerPrefs.HasKey(PPKEY_BOWSER_LASTPING))
      {
        PlayerPrefs.DeleteKey(PPKEY_BOWSER_LASTPING);
      }
      PlayerPrefs.Save();

      // Rounded to whole seconds from the stored launch time. If OnBowserLaunched never ran on
      // this instance, the start is 0 and this is the whole time since startup.
      var secondsInBowser = Mathf.RoundToInt(Time.realtimeSinceStartup - session.secondBowserStarted);
      Track("bowser_closed")
        .AddParameter("seconds_in_bowser", secondsInBowser)
        .AddParameter("reason", exitReason.ToString())
        .Submit();
    }

    /// <summary>
    /// Mirrors OnBowserLaunched for rooms. PhotonNetwork.CurrentRoom must be non-null here because
    /// its MaxPlayers is read without a check.
    /// </summary>
    void IBowserRoomTracking.OnJoinedRoom(int playerCount)
    {
      session.secondPlayerJoinedRoom = Time.realtimeSinceStartup;

      // save time so we can track in case of game crash
      PlayerPrefs.SetFloat(PPKEY_BOWSER_ROOM_JOINED, session.secondPlayerJoinedRoom);
      PlayerPrefs.Save();

      int maxRoomSize = PhotonNetwork.CurrentRoom.MaxPlayers;

      // time_local and time_utc come from DateTime.ToString, so their format follows the current
      // culture.
      Track("bowser_room_joined")
        .AddParameter("current_room_capacity", maxRoomSize)
        .AddParameter("current_room_player_count", playerCount)
        .AddParameter("time_local", DateTime.Now.ToString())
        .AddParameter("time_utc", DateTime.UtcNow.ToString())
        .Submit();
    }

    void IBowserRoomTracking.OnLeftRoom()
    {
      if (PlayerPrefs.HasKey(PPKEY_BOWSER_ROOM_JOINED))
      {
        PlayerPrefs.DeleteKey(PPKEY_BOWSER_ROOM_JOINED);
      }
      if (PlayerPrefs.HasKey(PPKEY_BOWSER_ROOM_LASTPING))
      {
        PlayerPrefs.DeleteKey(PPKEY_BOWSER_ROOM_LASTPING);
      }
      PlayerPrefs.Save();

      // The current room may already be null when leaving, so capacity and player count are added
      // only while it is still set.
      Room room = PhotonNetwork.CurrentRoom;
      int secondsInRoom = Mathf.RoundToInt(Time.realtimeSinceStartup - session.secondPlayerJoinedRoom);
      Tracking.TrackingEvent eventToSubmit = Track("bowser_room_left")
        .AddParameter("time_local", DateTime.Now.ToString())
        .AddParameter("time_utc", DateTime.UtcNow.ToString())
        .AddParameter("seconds_in_room", secondsInRoom);

      if (room != null)
      {
        eventToSubmit.AddParameter("current_room_capacity", (int) room.MaxPlayers);
        eventToSubmit.AddParameter("current_room_player_count", (int) room.PlayerCount);
      }
      
      eventToSubmit.Submit();
    }

    void IBowserRoomTracking.TrackCreateRoomFailed(short returnCode, string message)
    {
      Track("bowser_room_create_failed")
        .AddParameter("return_code", returnCode)
        .AddParameter("message", message)
        .Submit();
    }

    void IBowserRoomTracking.TrackJoinRoomFailed(short returnCode, string message)
    {
      Track("bowser_room_join_failed")
        .AddParameter("return_code", returnCode)
        .AddParameter("message", message)
        .Submit();
    }

    void IBowserRoomTracking.TrackLostConnection(string cause)
    {
      Track("bowser_connection_lost")
        .AddParameter("photon_disconnect_cause", cause)
        .Submit();
    }

    void IEmoteSpawnerTracking.OnEmoteSpawned(int selectedEmote)
    {
      Track("bowser_emotes_sent")
        .AddParameter("emoteType", selectedEmote)
        .Submit();
    }

    /// <summary>
    /// Sends nothing when trackingParameters is null; otherwise each parameter attaches its own
    /// values. This calls Tracking.Track directly rather than the Track helper, so the event has no
    /// session_id.
    /// </summary>
    void IGrabbableTracking.OnGrab(string grabbableName, string device, TrackingParameter[] trackingParameters)
    {
      if (trackingParameters != null)
      {
        var grabTrack = Fidelity.Telemetry.Tracking.Track("bowser_interact")
        .AddParameter("action", "grab");

        foreach (TrackingParameter t in trackingParameters)
        {
          t.AttachToEvent(grabTrack);
        }

        grabTrack.Submit();
      }
    }

    /// <summary>
    /// Same shape as OnGrab with action "drop", and likewise without session_id.
    /// </summary>
    void IGrabbableTracking.OnGrabEnd(string grabbableName, string device, Vector3 throwForce, Vector3 angularThrowForce, TrackingParameter[] trackingParameters)
    {
      if (trackingParameters != null)
      {
        var dropTrack = Fidelity.Telemetry.Tracking.Track("bowser_interact")
        .AddParameter("action", "drop");
        foreach (TrackingParameter t in trackingParameters)
        {
          t.AttachToEvent(dropTrack);
        }
        dropTrack.Submit();
      }
    }

    void IMotherbrainGroupLaunchTracking.TrackGroupLaunchStarted(int playerCount, string groupId, string moduleType)
    {
      // Sets the shared static start origin to Bowser before the group launch event is submitted.
      MotherTracker.startOrigin = MotherTracker.StartOrigin.Bowser;
      Track("bowser_group_launch_started")
        .AddParameter("player_count", playerCount)
        .AddParameter("group_id", groupId)
        .AddParameter("module_type", moduleType)
        .Submit();
    }

    void IPaintingRoomTracking.TrackMiniatureChanged(PaintingModelType type)
    {
      Track("bowser_on_miniature_changed")
        .AddParameter("type", type.ToString())
        .Submit();
    }

    void IPaintingRoomTracking.OnPaintingPaletteSwitched(PaletteType type)
    {
      Track("bowser_on_palettetype_changed")
        .AddParameter("type", type.ToString())
        .Submit();
    }

    void IPaintingRoomTracking.TrackFillBucketUsed(FillBucketData.FillType type)
    {
      Track("bowser_on_fillbucket_used")
        .AddParameter("type", type.ToString())
        .Submit();
    }

    void IPaintingRoomTracking.OnPaintingColorSelected(IPaintingRoomTracking.PaintingRoomSelectColorSource source, IPaintingRoomTracking.PaintingRoomSelectColorTool selectionTool, Color32 color)
    {
      Track("bowser_painting_color_selected")
        .AddParameter("colorSource", source.ToString())
        .AddParameter("selectionTool", selectionTool.ToString())
        .AddParameter("color", color.ToString())
        .Submit();
    }

    void IPaintingRoomTracking.OnPaintingUndoRedoPressed(bool wasUndo)
    {
      Track("bowser_painting_undoredo")
        .AddParameter("wasUndo", wasUndo)
        .Submit();
    }

    void IPaintingRoomTracking.TrackGoingToPaintingRoom(int numberOfAvailableSlots)
    {
      Track("bowser_enter_painting_room")
        .AddParameter("numFreeSlots", numberOfAvailableSlots)
        .Submit();
    }

    void IPaintingRoomTracking.TrackingLeavingPaintingRoom()
    {
      Track("bowser_leave_painting_room")
        .Submit();
    }

    void IPhotoCameraTracking.TrackTakePhoto()
    {
      Track("bowser_photo_taken").Submit();
    }

    void IPhotoCameraTracking.TrackUploadPhoto(bool success)
    {
      Track("bowser_photo_uploaded")
        .AddParameter("success", success)
        .Submit();
    }

    void ISeatTracking.OnPlayerSatDown(TrackingParameter[] trackingParameters)
    {
      Track("bowser_painting_satdown").Submit();
    }

    void ISeatTracking.OnPlayerStoodUp(TrackingParameter[] trackingParameters)
    {
      // do nothing, I doubt this is something we'll track because it's less necessary
    }
  }
}
