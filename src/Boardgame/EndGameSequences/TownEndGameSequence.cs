/*
 * Queues the town boss ending. After 0.5 s the boss switches to its downed state. The boss's
 * timeline child is then reparented and set up between the boss's middle and the board centre,
 * with three camera highlights. Boss music stops and the timeline's own sequence runs. Afterwards
 * the timeline is cleaned up, the boss is hidden, and two voice lines follow. A missing boss or
 * timeline is logged and leaves the queue empty.
 */
using Prototyping;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.GameplayEffects;
using Boardgame.BoardPiece;

using Boardgame.Data;
using Boardgame.Sequence;

using UnityEngine.Playables;

namespace Boardgame.EndGameSequences {
	public class TownEndGameSequence : SequentialSequence {
		const string LOG_CAT = nameof(TownEndGameSequence);
		
		readonly Transform audioPlaybackTransform;
		readonly Transform bossPieceTf;

		const float WAIT_BETWEEN_VO = 1.0f;

		public TownEndGameSequence(Piece bossPiece, BoardModel boardModel, Transform newTimelineParent, int randomSeed) {
			if (bossPiece == null || bossPiece.GameObject == null) {
				RG.LogError($"{LOG_CAT}: No bossPiece to operate on!");
				return;
			}

			audioPlaybackTransform = RG.ActiveCamera.transform;
			bossPieceTf            = bossPiece.GameObject.transform;

			var midTransform = bossPiece.GetPieceInternalAssets().midTransform;
			if (midTransform == null) {
				RG.LogWarn("Boss has no midTransform, will default to using piece position instead.");
			}

			// Without a midTransform, the boss middle falls back to one unit above the piece's
			// position.
			var bossMiddlePos = midTransform == null ? new Vector3(bossPieceTf.position.x, bossPieceTf.position.y + 1.0f, bossPieceTf.position.z) : midTransform.position;

			// Only a child named exactly after the TownEndGameSequenceTimeline type is searched.
			var timeline = Fidelity.UnityMisc.Find.ComponentOnChild<TownEndGameSequenceTimeline>(bossPieceTf, nameof(TownEndGameSequenceTimeline));
			if (timeline == null) {
				RG.LogError($"{LOG_CAT}: No {nameof(TownEndGameSequenceTimeline)} found on boss piece child named '{nameof(TownEndGameSequenceTimeline)}'. Make sure the component has been added.");
				return;
			}
			
			var dim                  = boardModel.GetGridDimension();
			// Integer division picks the middle tile: a 9 by 9 grid gives tile (4, 4), and an 8 by
			// 8 grid gives (4, 4) too.
			var middleOfBoardPos     = boardModel.GetLocalPosForTile(new IntPoint2D(dim.x / 2, dim.y / 2));

			AddSequence(new WaitSequenceNode(0.5f));
			AddSequence(new LambdaSequenceNode(()=>{
				ElvenKingSwitchStateHelper.SwitchState(bossPiece, new ElvenKingSwitchStateData(PieceVisualStateFlag.ElvenKingDowned));
			}));
			AddSequence(new LambdaSequenceNode(()=>{
				timeline.transform.SetParent(newTimelineParent);
				timeline.SetupTimeline(bossPieceTf, bossMiddlePos, middleOfBoardPos);
				NonVRCameraHighlight.RunCameraHighlight(bossPieceTf, 5f, 0.0f, 8f, 0.0f, LeanTweenType.notUsed, false);
				NonVRCameraHighlight.RunCameraHighlight(timeline.transform, 14f, 200f, 20f, 0f, LeanTweenType.notUsed, false);
				NonVRCameraHighlight.RunCameraHighlight(bossPieceTf, 6.0f, 0.0f, 10f, 0.0f, LeanTweenType.notUsed, false);
			}));
			
			AddSequence(new LambdaSequenceNode(()=> {
				MotherbrainAudio.StopBossMusic();
			}));
			
			// The lazy node calls CreateSequence only when it is reached, after SetupTimeline has
			// run in the earlier node.
			AddSequence(new LazySequenceNode((s) => {
				s.AddSequence(timeline.CreateSequence());
			}));
			AddSequence(new LambdaSequenceNode(()=>{
				timeline.CleanupTimeline();
				// The boss is hidden only after the timeline's sequence and its cleanup have run.
				bossPieceTf.gameObject.SetActive(false);
			}));
			
			AddTriggerVOAndWaitForPause(0, randomSeed, WAIT_BETWEEN_VO);
			AddTriggerVOAndWaitForPause(1, randomSeed, WAIT_BETWEEN_VO);
		}

		void AddTriggerVOAndWaitForPause(int endGameVOSequenceIndex, int randomSeed, float wait) {
			var totalLengthInSec = MotherbrainAudio.GetEndSequenceVOLengthInSeconds(endGameVOSequenceIndex, randomSeed);
			// A voice index with no length adds no nodes.
			if (totalLengthInSec <= 0) return;

			AddSequence(new LambdaSequenceNode(wait, () =>
				MotherbrainAudio.PlayEndSequenceVO(endGameVOSequenceIndex, audioPlaybackTransform, randomSeed)));

			// The pause matches the length looked up with the same index and seed as the played
			// line.
			AddSequence(new WaitSequenceNode(totalLengthInSec));
		}
	}
}
