/*
 * Draws short-lived colored trails for each player's two hands and shares them between clients
 * through Photon RPCs. While the local player holds an index trigger, Update sends that hand's
 * drawing position each frame to every client through RPCAddLineNode, which appends it to the
 * matching PlayerLine. A triggered circle ping replaces hand drawing and sweeps two mirrored
 * points around a center. Each frame UpdateNodes ages and drops the oldest node of each line, then
 * RenderNodes copies changed lines into their LineRenderers, using the dirty flags set wherever
 * nodes change.
 */
using Photon.Pun;
using Prototyping;
using UnityEngine;

namespace Boardgame
{
    public class LineDrawingModule : StartupBehaviour
    {
        /// <summary>
        /// Position and age of the one running ping; being immutable, AnimateCirclePing replaces
        /// the whole value each frame to advance time.
        /// </summary>
        private readonly struct CirclePingInfo
        {
            public readonly Vector3 center;
            public readonly float elapsedTime;

            public CirclePingInfo(Vector3 center, float elapsedTime)
            {
                this.center = center;
                this.elapsedTime = elapsedTime;
            }
        }

        /// <summary>
        /// Trail for one hand of one slot, looked up by that slot and hand pair through
        /// GetPlayerLine.
        /// </summary>
        protected class PlayerLine
        {
            public LineRenderer lineRenderer;
            /// <summary>
            /// Set whenever the nodes change so that RenderNodes rebuilds only this line's renderer
            /// positions.
            /// </summary>
            public bool lineDataDirty;
            /// <summary>
            /// Frame number before which AddLineNodeForCurrentPlayer refuses to send a node when
            /// asked to check frames; RPCAddLineNode sets it.
            /// </summary>
            public int nextValidFrame;
            public int playerSlot;
            public bool isLeftHand;
            public float lastDrawHeight;

            public void DoDestroy()
            {
                if (lineRenderer != null)
                {
                    Destroy(lineRenderer.gameObject);
                }
            }

            /// <summary>
            /// Oldest node sits at index 0; RPCAddLineNode keeps the count at maxDrawNodes by
            /// dropping that node first.
            /// </summary>
            public System.Collections.Generic.List<LineNode> lineNodes = new System.Collections.Generic.List<LineNode>(maxDrawNodes);
            /// <summary>
            /// When false, incoming nodes are ignored; EnableOtherTeamsLines toggles it.
            /// </summary>
            public bool isEnabled = true;
        }

        protected class LineNode
        {
            public Vector3 pos;
            /// <summary>
            /// Only counts down while this node is first in its list, see UpdateNodes.
            /// </summary>
            public float timeToLive;
        }

        protected System.Collections.Generic.List<PlayerLine> playerLines = new System.Collections.Generic.List<PlayerLine>();
        private const int maxDrawNodes = 30;
        private const int framesBetweenNodes = 1;
        /// <summary>
        /// Example at 60 fps, where dt is about 0.0167: the oldest node lasts two frames, 0.025 to
        /// 0.0083, then below zero and removed. With one node added per frame, a held trigger grows
        /// the trail to the 30 node cap, and after release it shrinks by about one node every two
        /// frames.
        /// </summary>
        private const float nodeTimeToLive = 0.025f;
        /// <summary>
        /// Module-wide flag so RenderNodes can return early when no line changed since the last
        /// render.
        /// </summary>
        private bool needsRedraw = false;
        /// <summary>
        /// Null when no ping runs; while set, Update animates the ping instead of reading hand
        /// input.
        /// </summary>
        private CirclePingInfo? activeCirclePing = null;

        public override void InternalSetup()
        {

        }

        public override void Init()
        {

        }

        /// <summary>
        /// Each slot gets a left and a right line, found later by GetPlayerLine.
        /// </summary>
        public void OnPlayerJoined(int slot)
        {
            playerLines.Add(SetupPlayerLine(slot, true));
            playerLines.Add(SetupPlayerLine(slot, false));
        }

        /// <summary>
        /// Both lines are removed from the list and their GameObjects destroyed; a hand with no
        /// line is skipped.
        /// </summary>
        public void OnPlayerLeft(int slot)
        {
            PlayerLine leftLine = GetPlayerLine(slot, true);
            PlayerLine rightLine = GetPlayerLine(slot, false);

            if (leftLine != null)
            {
                playerLines.Remove(leftLine);
                leftLine.DoDestroy();
            }
            if (rightLine != null)
            {
                playerLines.Remove(rightLine);
                rightLine.DoDestroy();
            }
        }

        /// <summary>
        /// Returns null for slot -1; otherwise builds a child GameObject with a world-space
        /// LineRenderer in the slot's color. The caller must add the result to playerLines.
        /// </summary>
        private PlayerLine SetupPlayerLine(int slot, bool leftHand)
        {
            if (slot == -1)
            {
                return null;
            }

            PlayerLine newLine = new PlayerLine();

            string handName = leftHand ? "leftHand" : "rightHand";
            GameObject lineObj = new GameObject($"Line_slot{slot}_{handName}");
            lineObj.transform.SetParent(this.gameObject.transform);
            lineObj.transform.localPosition = Vector3.zero;
            newLine.lineRenderer = lineObj.AddComponent<LineRenderer>();
            newLine.lineRenderer.useWorldSpace = true;
            newLine.lineRenderer.widthMultiplier = 0.05f;
            newLine.lineRenderer.positionCount = 0;
            newLine.lineRenderer.material = new Material(Shader.Find("Sprites/Default"));

            //generalized for arbitrary number of players/hands
            Color color = gameContext.commonRegistry.colorConfigs.GetColorForPlayerSlot(slot);
            newLine.lineRenderer.startColor = color;
            newLine.lineRenderer.endColor = color;

            newLine.playerSlot = slot;
            newLine.isLeftHand = leftHand;

            return newLine;
        }

        //view-only/unsynced inputs
        private bool AnyThumbLeft() => RG.Input.GetButton(Button.LeftThumbUp, ButtonPhase.Holding) || RG.Input.GetButton(Button.LeftThumbDown, ButtonPhase.Holding) || RG.Input.GetButton(Button.LeftThumbLeft, ButtonPhase.Holding) || RG.Input.GetButton(Button.LeftThumbRight, ButtonPhase.Holding);
        /// <summary>
        /// True while any of the four thumbstick directions on that hand is held, which stops
        /// DrawLinesFromHands drawing for that hand, as AnyThumbLeft does for the left.
        /// </summary>
        private bool AnyThumbRight() => RG.Input.GetButton(Button.RightThumbUp, ButtonPhase.Holding) || RG.Input.GetButton(Button.RightThumbDown, ButtonPhase.Holding) || RG.Input.GetButton(Button.RightThumbLeft, ButtonPhase.Holding) || RG.Input.GetButton(Button.RightThumbRight, ButtonPhase.Holding);

        /// <summary>
        /// Adds one pair of mirrored nodes per frame for the given slot, the left hand at center
        /// plus the offset and the right hand at center minus it, then advances elapsed time by
        /// Time.deltaTime. Once 3.5 seconds have passed the ping is cleared, so Update returns to
        /// hand drawing on the next frame.
        /// </summary>
        private void AnimateCirclePing(int slot)
        {
            if (!HasCirclePing()) { return; }

            CirclePingInfo info = activeCirclePing.Value;

            Vector3 center = info.center;
            float elapsedTime = info.elapsedTime;

            if (elapsedTime >= 3.5f)
            {
                activeCirclePing = null;
                return;
            }

            if (elapsedTime < 3.5f)
            {
                // The radius eases from 1.5 to 0.55 over the first 0.5 seconds and then stays at
                // 0.55, while the sweep angle eases over the full 3.5 seconds. Example at elapsed
                // 0.25: progression 0.5, easeOutCubic gives 1 + (0.5 - 1)^3 = 0.875 of the way, so
                // the radius is 1.5 - 0.95 * 0.875 = 0.66875.
                float radiusProgression = Mathf.Min(elapsedTime / 0.5f, 1f);
                float sweepProgressionNotEased = Mathf.Min(elapsedTime / 3.5f, 1f);
                float sweepProgression = LeanTween.easeOutCubic(0f, 50.265484f, sweepProgressionNotEased);
                float radius = LeanTween.easeOutCubic(1.5f, 0.55f, radiusProgression);

                // Sine on x and cosine on z put the point on a horizontal circle around the
                // center.
                Vector3 lineNodeOffset = new Vector3(Mathf.Sin(sweepProgression) * radius,
                    0f,
                    Mathf.Cos(sweepProgression) * radius);

                // Only the first frame after TriggerCirclePing has an elapsed time of exactly 0,
                // so only that frame's nodes clear the existing trails.
                bool clear = elapsedTime == 0f;

                // checkFrame is true, so a node is skipped when the line's next valid frame has
                // not yet come.
                AddLineNodeForCurrentPlayer(slot, true, center + lineNodeOffset, true, clear);
                AddLineNodeForCurrentPlayer(slot, false, center - lineNodeOffset, true, clear);
            }

            activeCirclePing = new CirclePingInfo(center, elapsedTime + Time.deltaTime);
        }

        /// <summary>
        /// Starts or restarts the ping on this client only; other clients see just the nodes it
        /// produces, sent through RPCs.
        /// </summary>
        public void TriggerCirclePing(Vector3 position)
        {
            activeCirclePing = new CirclePingInfo(position, 0);
        }
        protected void ClearCirclePing()
        {
            activeCirclePing = null;
        }

        protected bool HasCirclePing()
        {
            return activeCirclePing != null;
        }

        /// <summary>
        /// Only a player holding a slot draws, but aging and rendering run for every line each
        /// frame, so remote trails still fade here.
        /// </summary>
        protected void Update()
        {
            if (PlayerHub.PlayerHasSlot(PlayerHub.MyPlayerID))
            {
                int slot = PlayerHub.MyPlayerSlot;

                if (HasCirclePing())
                {
                    AnimateCirclePing(slot);
                    //under current plans, the ping just takes over the 2d drawing
                }
                else
                {
                    DrawLinesFromHands(slot);
                }
            }

            UpdateNodes();
            RenderNodes();
        }

        /// <summary>
        /// A hand draws while its index trigger is held, it is not grabbing and none of its
        /// thumbstick directions is held.
        /// </summary>
        private void DrawLinesFromHands(int slot)
        {
            bool checkLeftBrush = RG.Input.GetButton(Button.LeftIndex, ButtonPhase.Holding);
            bool checkRightBrush = RG.Input.GetButton(Button.RightIndex, ButtonPhase.Holding);
            if (checkLeftBrush && !RG.GetHandTracking().IsGrabbing(HandType.Left) && !AnyThumbLeft())
            {
                Vector3 leftHandLinedrawingPosition = gameContext.avatarController.GetLeftLinedrawingPosition(slot);
                AddLineNodeForCurrentPlayer(slot, true, leftHandLinedrawingPosition, true, false); //special check frame
            }
            if (checkRightBrush && !RG.GetHandTracking().IsGrabbing(HandType.Right) && !AnyThumbRight())
            {
                Vector3 rightHandLinedrawingPosition = gameContext.avatarController.GetRightLinedrawingPosition(slot);
                AddLineNodeForCurrentPlayer(slot, false, rightHandLinedrawingPosition, true, false);
            }
        }

        /// <summary>
        /// Linear search by slot and hand; returns the first match or null.
        /// </summary>
        protected PlayerLine GetPlayerLine(int slot, bool isLeftHand)
        {
            for (int i = 0; i < playerLines.Count; i++)
            {
                if (playerLines[i].playerSlot == slot && playerLines[i].isLeftHand == isLeftHand)
                {
                    return playerLines[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the node to all clients instead of adding it directly, so the sender's own line
        /// changes through the same RPCAddLineNode path as everyone else's. Without a local line
        /// for the pair nothing is sent.
        /// </summary>
        protected void AddLineNodeForCurrentPlayer(int playerSlot, bool isLeftHand, Vector3 pos, bool checkFrame, bool clearExisting)
        {
            PlayerLine playerLine = GetPlayerLine(playerSlot, isLeftHand);

            if (playerLine == null)
            {
                return;
            }

            if (checkFrame && Time.frameCount < playerLine.nextValidFrame)
            {
                return;
            }

            gameContext.photonView.RPC("RPCAddLineNode", RpcTarget.All, playerSlot, isLeftHand, pos, clearExisting);
        }

        /// <summary>
        /// Adds a node on each client. A missing line is created on demand, so a client with no
        /// line for that slot and hand still shows the trail; a new line is empty, so clearing and
        /// capping are skipped for it. For an existing line a clear empties it, otherwise a full
        /// line drops its oldest node before the add.
        /// </summary>
        [PunRPC]
        protected void RPCAddLineNode(int playerSlot, bool isLeftHand, Vector3 pos, bool clearExisting)
        {
            PlayerLine playerLine = GetPlayerLine(playerSlot, isLeftHand);

            if (playerLine == null)
            {
                playerLine = SetupPlayerLine(playerSlot, isLeftHand);
                if (playerLine != null) //not always available
                {
                    playerLines.Add(playerLine);
                }
                else
                {
                    return;
                }
            }
            else if (clearExisting)
            {
                playerLine.lineNodes.Clear();
            }
            else if (playerLine.lineNodes.Count == maxDrawNodes)
            {
                playerLine.lineNodes.RemoveAt(0);
            }

            // A disabled line takes no node, but the frame limit and dirty flags below are still
            // updated.
            if (playerLine.isEnabled)
            {
                playerLine.lineNodes.Add(new LineNode() { pos = pos, timeToLive = nodeTimeToLive });
            }

            // With framesBetweenNodes at 1, the next node is allowed on the following frame.
            playerLine.nextValidFrame = Time.frameCount + framesBetweenNodes;
            playerLine.lineDataDirty = true;
            needsRedraw = true;
        }

        /// <summary>
        /// Only the first node of each line ages; the rest keep their full time until they become
        /// first, so a trail shrinks from its oldest end by at most one node per frame.
        /// </summary>
        private void UpdateNodes()
        {
            float dt = Time.deltaTime;
            for (int i=0; i<playerLines.Count; i++)
            {
                if (playerLines[i].lineNodes.Count == 0)
                {
                    continue;
                }
                PlayerLine line = playerLines[i];
                line.lineNodes[0].timeToLive -= dt;
                if (line.lineNodes[0].timeToLive <= 0)
                {
                    line.lineNodes.RemoveAt(0);
                    line.lineDataDirty = true;
                    needsRedraw = true;
                }

            }
        }

        /// <summary>
        /// Toggles lines whose slot's player is on a different team from the local player.
        /// Disabling empties the line at once, while enabling only lets new nodes in again.
        /// </summary>
        public void EnableOtherTeamsLines(bool enable)
        {
            foreach (PlayerLine line in playerLines)
            {
                if (PlayerHub.GetPlayerTeam(PlayerHub.GetPlayerFromSlot(line.playerSlot)) != PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID))
                {
                    line.isEnabled = enable;
                    if (!enable)
                    {
                        //clear the line, leave the line data empty
                        line.lineNodes.Clear();
                        line.lineDataDirty = true;
                        needsRedraw = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each dirty line's node positions into a new array and hands it to its
        /// LineRenderer; a line with no nodes gets zero positions and shows nothing.
        /// </summary>
        private void RenderNodes()
        {
            if (!needsRedraw)
            {
                return;
            }
            // Cleared before the loop; the dirty flags are per line, so unchanged lines keep their
            // current positions.
            needsRedraw = false;

            for (int i=0; i<playerLines.Count; i++)
            {
                if (playerLines[i].lineDataDirty)
                {
                    playerLines[i].lineDataDirty = false;
                    int nodeCount = playerLines[i].lineNodes.Count;
                    Vector3[] drawNodes = new Vector3[nodeCount];
                    for (int j = 0; j < nodeCount; j++)
                    {
                        drawNodes[j] = playerLines[i].lineNodes[j].pos;
                    }

                    playerLines[i].lineRenderer.positionCount = nodeCount;
                    playerLines[i].lineRenderer.SetPositions(drawNodes);
                }
            }

            
        }

    }
}
