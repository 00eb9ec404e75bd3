using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using UnityEngine;
using Utils;

namespace Prefabs.ParticleEffects
{
    /// <summary>
    /// A simple particle animation script that makes a chain extend toward a target, then pull back. Made as a replacement for the default
    /// particle system based grapple effect
    /// </summary>
    public class GrappleHook : MonoBehaviour
    {
        private static readonly int Intensity = Shader.PropertyToID("_Intensity");

        /// <summary>
        /// The hook asset
        /// </summary>
        public GameObject hook;

        /// <summary>
        /// The animated chain asset
        /// </summary>
        public LineRenderer chain;

        /// <summary>
        /// The pooled game object this exists on
        /// </summary>
        private PooledGameObject _self;

        /// <summary>
        /// RNG to use for sound
        /// </summary>
        private IRnd _rnd;

        /// <summary>
        /// The config is a separate type to make it easier to use this effect with scriptable objects, just referenced whatever asset it is to
        /// the config.
        /// </summary>
        private Config _config;

        /// <summary>
        /// Whether the grapple should retract or not.
        /// </summary>
        private bool _retractHook;
        
        /// <summary>
        /// Where the hook should start casting from
        /// </summary>
        private Transform _source;

        /// <summary>
        /// The weapon asset that the effect was given as a source
        /// </summary>
        private GameObject _sourceWeapon;

        /// <summary>
        /// If the destination is a transform, that transform is stored here, otherwise its stored in _destPos
        /// </summary>
        private Transform _destTf;

        /// <summary>
        /// The location on the board that the grapple was cast on, which is the same as a ground tile. If that ground tile has a piece
        /// occupying it, _destTf is assigned that piece position transform instead of using this
        /// </summary>
        private Vector3? _destPos;

        /// <summary>
        /// Time that the hook was spawned
        /// </summary>
        private float _startTime;

        private bool _throwSoundPlayed;

        private bool _holdSoundPlayed;

        private bool _retractSoundPlayed;

        private MaterialPropertyBlock mpb;

        public Transform DestTf
        {
            get { return _destTf; }
        }

        public void Init(
            PooledGameObject self,
            BoardModel boardModel,
            PieceAndTurnController pieceAndTurnController,
            IRnd rnd,
            Config config,
            Piece piece,
            IntPoint2D target,
            bool retractHook)
        {
            mpb = new MaterialPropertyBlock();
            _self = self;
            _rnd = rnd;
            // The weapon is hidden while the hook is out and shown again in Destroy, so every path
            // that ends the effect has to go through Destroy.
            _sourceWeapon = new PieceTags(piece.GameObject).GetTagged(BoardPieceTag.Tags.Weapon);

            _source = _sourceWeapon ? _sourceWeapon.transform : piece.GetPieceInternalAssets().midTransform;

            var targetPiece = pieceAndTurnController.FindPieceWithPosition(target, PieceAndTurnController.SearchPiece.All);
            if (targetPiece != null)
            {
                _destTf = targetPiece.GetPieceInternalAssets().midTransform;
                _destPos = null;
            }
            else
            {
                _destTf = null;
                _destPos = boardModel.GetLocalPosForTile(target);
            }

            _startTime = Time.time;
            _config = config;
            _retractHook = retractHook;
            if (_sourceWeapon)
            {
                _sourceWeapon.SetActive(false);
            }

            // Draws the first frame right away, so the chain and hook are placed before the next
            // Update runs.
            Update();
        }

        private void Update()
        {
            // _source is only assigned in Init, so a null here means the pooled object is active
            // without having been initialised.
            if (_source == null)
            {
                Debug.LogWarning("GrappleHook script did not have Init method called");
                return;
            }

            Vector3 targetPos;
            if (_destPos == null)
            {
                // The target piece was destroyed while the hook was out, so there is nothing left
                // to follow; the effect releases itself back to the pool.
                if (_destTf == null)
                {
                    Destroy();
                    return;
                }

                targetPos = _destTf.position;
            }
            else
            {
                targetPos = _destPos.Value;
            }

            var sourcePos = _source.position;

            chain.SetPosition(0, sourcePos);

            // Elapsed time drives every phase: throw from 0 to throwDuration, hold until
            // throwDuration+holdDuration, then retract for retractDuration. For example, with
            // 0.3/0.5/0.4 the effect ends at 1.2s.
            float time = Time.time - _startTime;

            // Each sound fires once, on the first frame at or after its phase start, and the flags
            // stop it from repeating.
            PlaySound(_config.throwSound, time, 0, ref _throwSoundPlayed);
            PlaySound(_config.holdSound, time, _config.throwDuration, ref _holdSoundPlayed);
            PlaySound(_config.retractSound, time, _config.throwDuration + _config.holdDuration, ref _retractSoundPlayed);

            float lerpT;
            if (time < _config.throwDuration)
            {
                lerpT = Mathf.InverseLerp(0, _config.throwDuration, time);
            }
            else if (time < _config.throwDuration + _config.holdDuration)
            {
                lerpT = 1;
            }
            else if (time < _config.throwDuration + _config.holdDuration + _config.retractDuration)
            {
                // The reversed InverseLerp runs lerpT from 1 down to 0 across the retract phase.
                // Without retraction the chain stays fully extended.
                if (_retractHook)
                {
                    lerpT = Mathf.InverseLerp(
                        _config.throwDuration + _config.holdDuration + _config.retractDuration,
                        _config.throwDuration + _config.holdDuration,
                        time);
                }
                else
                {
                    lerpT = 1;
                }
            }
            else
            {
                // When holdForever is set, the effect never destroys itself and stays on its final
                // pose until Destroy is called from outside.
                if (_config.holdForever)
                {
                    lerpT = _retractHook ? 0 : 1;
                }
                else
                {
                    // doneRetractSound plays only on this final frame, so a throwaway flag is
                    // enough.
                    bool notUsed = default;
                    PlaySound(_config.doneRetractSound, time, 0, ref notUsed);
                    Destroy();
                    return;
                }
            }

            Vector3 endPos = Vector3.Lerp(sourcePos, targetPos, lerpT);
            chain.SetPosition(1, endPos);

            // The intensity curve is sampled over the whole effect length, normalised to the range
            // 0 to 1, and clamps at 1 once that length is over.
            mpb.SetFloat(Intensity, 
                _config.intensity.Evaluate(Mathf.InverseLerp(0, _config.throwDuration + _config.holdDuration + _config.retractDuration, time)));
            chain.SetPropertyBlock(mpb);
            
            // The hook faces back toward the source. If source and target coincide, LookRotation
            // gets a zero vector.
            Quaternion hookRotation = UnityEngine.Quaternion.LookRotation(sourcePos - targetPos);
            hook.transform.SetPositionAndRotation(endPos, hookRotation);
        }

        /// <summary>
        /// Plays the sound once time reaches startAt, then sets hasPlayed so later frames skip it.
        /// </summary>
        private void PlaySound(SoundTriggerCollection sound, float time, float startAt, ref bool hasPlayed)
        {
            if (time < startAt || hasPlayed)
                return;
            hasPlayed = true;
            sound.Play(hook.transform, _rnd.Next(), true);
        }

        /// <summary>
        /// Shows the source weapon again before returning this object to the pool.
        /// </summary>
        public void Destroy()
        {
            if (_sourceWeapon)
            {
                _sourceWeapon.SetActive(true);
            }
            GameObjectPool.Instance.ReleaseGameObject(_self);
        }

        [Serializable]
        public class Config
        {
            public AnimationCurve intensity;
            public float throwDuration;
            public float holdDuration;
            public float retractDuration;
            public bool holdForever;
            [Tooltip("Played when the hook starts to be thrown")]
            public SoundTriggerCollection throwSound;
            [Tooltip("Played when the hook hits the target and is holding in place")]
            public SoundTriggerCollection holdSound;
            [Tooltip("Played when the hook is finished holding and begins retracting")]
            public SoundTriggerCollection retractSound;
            [Tooltip("Played when the hook is done retracting and finished with everything")]
            public SoundTriggerCollection doneRetractSound;
        }
    }
}
