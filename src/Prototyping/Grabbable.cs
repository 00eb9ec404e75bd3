/*
 * Tracks which hands touch and grab a scene object, moves it with a grabbing hand, and turns
 * recorded motion into a throw on release. Hands are stored as HandId unique ids in two lists, and
 * the touch and grab events fire only when the state flips between no hands and some hands.
 * OnGrabbed is the grab entry point: it updates the grab list through HandleGrabbed, reports the
 * change through a per-hand grabbed-serialize view when the object is networked without its own
 * PhotonView, then prepares or applies throw physics. While grabbed, GrabUpdate sets the pose and
 * raises movedFlag, LateUpdate samples the pose into a 16-slot ring buffer, and
 * OnPhotonSerializeView writes the pose only when movedFlag is set.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardPiece;
using static Boardgame.BoardPiece.GrabbableGhost;
using JetBrains.Annotations;
using Photon.Pun;
using UnityEngine;

namespace Prototyping
{
	public class Grabbable : MonoBehaviour, IPunObservable
	{
		public delegate Grabbable GetGrabbableDelegate();
		public delegate void GrabbableCallback(Grabbable who);
		public delegate void GrabbableMoveCallback(Grabbable who, HandId handId, Vector3 pos, Quaternion rot, ref bool moveHandled);
		public delegate void GrabbableStatusCallback(Grabbable who, HandId handId, bool status);
		public delegate void LocalTouchCallback(Grabbable who, HandId handId, bool isLocalTouched);

		/// <summary>
		/// Write-only; once set, GetActualObjectToGrab calls this delegate to decide which object a
		/// grab really takes.
		/// </summary>
		[HideInInspector]
		public GetGrabbableDelegate OverrideObjectToGrab
		{
			set
			{
				overrideObjectToGrab = value;
			}
		}

		public bool NeverNetworkSync { get; set; }

		public event GrabbableStatusCallback OnTouchStatusChanged;
		public event LocalTouchCallback OnLocalTouchStatusChanged;
		public event GrabbableStatusCallback OnGrabStatusChanged;
		public event GrabbableCallback OnThrown;

		public event GrabbableMoveCallback OnGrabMove;
 
		public event GrabbableCallback OnGrabbableDisabled;
		/// <summary>
		/// Starts with an empty handler, so the DisableGrabbing setter can invoke it without a null
		/// check.
		/// </summary>
		public event Action OnDisableGrabbingChanged = () => { };
		public bool DisableGrabbing
		{
			get
			{
				return disableGrabbing;
			}
			set
			{
				// Raises OnDisableGrabbingChanged only on a real change, so setting the same value
				// twice raises it once.
				if (disableGrabbing != value)
				{
					disableGrabbing = value;
					OnDisableGrabbingChanged();
				}
			}
		}
		private GetGrabbableDelegate overrideObjectToGrab;
		private Grabbable overrideObjectToGrabInstance;

		/// <summary>
		/// Shared registry keyed by networkID; OnDestroy removes this object's entry when
		/// networkedWithoutPhotonView is set.
		/// </summary>
		public static Dictionary<int, Grabbable> grabbables = new Dictionary<int, Grabbable>();

		/// <summary>
		/// -1 has every bit set, so the default drag layer mask covers all layers.
		/// </summary>
		public const int DefaultDragLayerMask = -1;

		public bool serialize = true;
		public bool isThrowable;
		public bool isGrabbable = true;
		public bool IsGrabbing
		{
			get
			{
				return grabbingHands.Count > 0;
			}
		}

		public bool IsTouching
		{
			get
			{
				return touchingHands.Count > 0;
			}
		}

		private bool needsNetworkSync;

		[HideInInspector]
		public bool disableTouches;

		[HideInInspector]
		public bool networkedWithoutPhotonView = false;

		[HideInInspector]
		public int networkID;

		[HideInInspector]
		public int preferredDragLayerMask = DefaultDragLayerMask;

		public Ghost ghost;
		/// <summary>
		/// Decodes each touching id's hand type from its low byte through HandId.HandTypeFromHandId
		/// and looks for the Left flag; with no touching hands it returns false.
		/// </summary>
		public bool IsTouchingLeft()
		{
			for (int i = 0; i < touchingHands.Count; i++)
			{
				var touchingHandType = HandId.HandTypeFromHandId(touchingHands[i]);
				if (touchingHandType.HasFlag(HandType.Left))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsTouchingRight()
		{
			for (int i = 0; i < touchingHands.Count; i++)
			{
				var touchingHandType = HandId.HandTypeFromHandId(touchingHands[i]);
				if (touchingHandType.HasFlag(HandType.Right))
				{
					return true;
				}
			}
			return false;
		}

		[SerializeField, HideInInspector] 
		private bool disableGrabbing;

		/// <summary>
		/// Both lists hold HandId.uniqueId values, and each id appears at most once in
		/// touchingHands. OnDisable clears both lists without raising status events.
		/// </summary>
		List<int> touchingHands = new List<int>(8);
		protected List<int> grabbingHands = new List<int>(8);
		/// <summary>
		/// The Rigidbody's kinematic setting as it was in Awake; release turns kinematic off only
		/// if it started off.
		/// </summary>
		private bool isKinematic;
		protected Rigidbody rb;

		public PhotonGrabbedSerializeView observedPhotonGrabbedSerializeView;

		[HideInInspector] public BaseGrabbableMiniature grabbableMiniature; 

		protected virtual void Awake()
		{
			rb = GetComponent<Rigidbody>();
			debugName = gameObject.name;

			// A throwable object needs a Rigidbody because ApplyThrowPhysics writes its
			// velocities, so that combination fails immediately.
			if (rb == null)
			{
				if (isThrowable)
				{
					throw new Exception("GrabbableObject cannot be throwable without Rigidbody " + gameObject.name);
				}
			}
			else
			{
				isKinematic = rb.isKinematic;
			}
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// Raises OnGrabbableDisabled and then drops all touches and grabs; OnTouchStatusChanged
		/// and OnGrabStatusChanged do not fire for this.
		/// </summary>
		private void OnDisable()
		{
			OnGrabbableDisabled?.Invoke(this);

			touchingHands.Clear();
			grabbingHands.Clear();
		}

		private bool isDestroyed = false;
		public bool IsDestroyed => isDestroyed;

		private void OnDestroy()
		{
			isDestroyed = true;
			if (networkedWithoutPhotonView)
			{
				grabbables.Remove(networkID);
			}
		}

		public bool CanTouch()
		{
			return !disableTouches && !IsGrabbing;
		}

		public bool CanGrab()
		{
			// Refused while any hand already holds the object. The override instance passes when
			// it is null or this object; otherwise that object's own CanGrab must also pass.
			return !IsGrabbing && 
			       !DisableGrabbing && 
			       isGrabbable && 
			       (overrideObjectToGrabInstance == null ||
			        overrideObjectToGrabInstance == this ||
			        overrideObjectToGrabInstance.CanGrab()); 
			
		}

		public void OnTouched(HandId handId, bool enterFlag)
		{
			HandleTouch(handId, enterFlag);
		}

		/// <summary>
		/// Counts touching hands whose player id, the unique id shifted right by 8, matches
		/// handId's player. An enter fires true only when the count is exactly 1, and an exit fires
		/// false only at 0. For example, left enters (count 1, fires), right enters (count 2,
		/// silent), left exits (count 1, silent), right exits (count 0, fires).
		/// </summary>
		private void CheckAndDispatchLocalTouch(HandId handId, bool enterFlag)
		{
			if (handId.HandType != HandType.Remote)
			{
				var localPlayerTouchingCount = 0;
				for (var i = 0; i < touchingHands.Count; i++)
				{
					if (HandId.PlayerIdFromUniqueId(touchingHands[i]) == handId.playerId)
					{
						localPlayerTouchingCount++;
					}
				}

				if (enterFlag && localPlayerTouchingCount == 1)
				{
					OnLocalTouchStatusChanged?.Invoke(this, handId, true);
				}
				else if (!enterFlag && localPlayerTouchingCount == 0)
				{
					OnLocalTouchStatusChanged?.Invoke(this, handId, false);
				}
			}
		}

		public void HandleTouch(HandId handId, bool enterFlag)
		{
			var wasTouching = IsTouching;
			
			// A repeated enter for a hand already listed, or an exit for an unlisted hand, leaves
			// the list unchanged.
			var handAlreadyTouching = touchingHands.Contains(handId.uniqueId);
			if(!handAlreadyTouching && enterFlag)
			{
				touchingHands.Add(handId.uniqueId);
			}
			else if(handAlreadyTouching && !enterFlag)
			{
				touchingHands.Remove(handId.uniqueId);
			}

			// Remote ids come from HandId.FromInt, which always marks them Remote, so other
			// players' hands never raise local-touch events.
			if (handId.HandType != HandType.Remote)
			{
				CheckAndDispatchLocalTouch(handId, enterFlag);
			}

			// Reports only transitions between no touching hands and some, passing the hand that
			// caused the change.
			if (IsTouching != wasTouching)
			{
				OnTouchStatusChanged?.Invoke(this, handId, IsTouching);
			}
		}

		/// <summary>
		/// Without an override delegate this returns the object itself; otherwise it returns
		/// whatever the delegate yields, which can be another object or null.
		/// </summary>
		public Grabbable GetActualObjectToGrab()
		{
			if (overrideObjectToGrab != null)
			{
				var toGrab = overrideObjectToGrab();
				if (toGrab != this)
				{
					overrideObjectToGrabInstance = this;
				}

				return toGrab;
			}
			return this;
		}

		public virtual void OnGrabbed(HandId handId, bool grabFlag)
		{
			var wasGrabbing = IsGrabbing;
			needsNetworkSync = !NeverNetworkSync;
			HandleGrabbed(handId, grabFlag);

			// For objects networked without a PhotonView, the local player's per-hand serialize
			// view carries the change. It is bound to this object on grab and unbound on release,
			// and the status with networkID is sent in both cases.
			if (networkedWithoutPhotonView && PhotonNetwork.IsConnected)
			{
				if (grabFlag)
				{
					var photonGrabbedSerializeView = PhotonGrabbedController.Instance.GetPhotonGrabbedSerializeView(PlayerHub.MyPlayerSlot, handId);
					photonGrabbedSerializeView.SetGrabbable(this);
					photonGrabbedSerializeView.SendGrabbedStatusChanged(handId.ToInt(), handId.HandType, grabFlag, networkID);
				}
				else
				{
					var photonGrabbedSerializeView = PhotonGrabbedController.Instance.GetPhotonGrabbedSerializeView(PlayerHub.MyPlayerSlot, handId);
					photonGrabbedSerializeView.SetGrabbable(null);
					photonGrabbedSerializeView.SendGrabbedStatusChanged(handId.ToInt(), handId.HandType, grabFlag, networkID);
				}
			}
			
			// For throwable objects, a grab clears the sample buffer and a release turns the
			// buffered motion into Rigidbody velocities.
			if (isThrowable)
			{
				if (grabFlag)
				{
					PrepareThrowing();
				}
				else
				{
					ApplyThrowPhysics();
				}
			}

			// Compares against the state captured before HandleGrabbed, so a refused grab or a
			// second hand joining raises nothing.
			if (IsGrabbing != wasGrabbing)
			{
				OnGrabStatusChanged?.Invoke(this, handId, IsGrabbing);
			}
		}

		/// <summary>
		/// A refused grab changes nothing. An accepted grab of a throwable object with a Rigidbody
		/// makes it kinematic and clears the throw buffer. A release removes the hand and restores
		/// non-kinematic only if the body was non-kinematic in Awake.
		/// </summary>
		public virtual void HandleGrabbed(HandId handId, bool grabFlag)
		{
			if (grabFlag)
			{
				if (CanGrab())
				{
					grabbingHands.Add(handId.uniqueId);
					if (rb != null && isThrowable)
					{
						rb.isKinematic = true;
					}

					PrepareThrowing();
				}
				else
				{
					return;
				}
			}
			else
			{
				grabbingHands.Remove(handId.uniqueId);
				if (rb != null && !isKinematic)
				{
					rb.isKinematic = false;
				}
			}
		}

		/// <summary>
		/// OnGrabMove subscribers can take over the move by setting the ref flag. An exception from
		/// them is logged and the default pose copy still runs unless the flag was set before the
		/// throw. Either path sets movedFlag for the next network write.
		/// </summary>
		public virtual void GrabUpdate(HandId handId, Transform targetPos)
		{
			if (OnGrabMove != null)
			{
				var handled = false;
				try
				{
					OnGrabMove(this, handId, targetPos.position, targetPos.rotation, ref handled);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}

				if (handled)
				{
					movedFlag = true;
					return;
				}
			}

			if (transform == null)
			{
				throw new Exception("Grabbable has been destroyed during update?? " + debugName);
			}
			transform.SetPositionAndRotation(targetPos.position, targetPos.rotation);
			movedFlag = true;
		}

		/// <summary>
		/// Runs after this frame's Update calls. It samples the pose once per frame while any hand
		/// grabs and copies the transform to an assigned serialize view.
		/// </summary>
		void LateUpdate()
		{
			if (IsGrabbing)
			{
				RecordVelocity();
			}

			if (observedPhotonGrabbedSerializeView != null)
			{
				observedPhotonGrabbedSerializeView.SetTransform(transform);
			}
		}

		protected void PrepareThrowing()
		{
			bufferLen = 0;
			bufferPos = 0;
		}

		Vector3[] velBuffer = new Vector3[buffSize];
		Quaternion[] rotBuffer = new Quaternion[buffSize];
		float[] timesBuffer = new float[buffSize];

		protected string debugName;

		/// <summary>
		/// Ring buffer of 16 samples: bufferPos is the next slot to write and wraps from 15 to 0,
		/// while bufferLen saturates at 16. Positions are local and rotations are world-space.
		/// </summary>
		private void RecordVelocity()
		{
			velBuffer[bufferPos] = transform.localPosition;
			rotBuffer[bufferPos] = transform.rotation;
			timesBuffer[bufferPos] = Time.time;
			bufferPos = bufferPos == buffSize - 1 ? 0 : bufferPos + 1;
			bufferLen = Mathf.Min(bufferLen + 1, buffSize);
		}

		const int buffSize = 16;
		private int bufferLen = 0;
		private int bufferPos = 0;
		public bool movedFlag;

		/// <summary>
		/// Sums the five per-step velocities between the six samples before bufferPos and divides
		/// by nAverages (6). For example, with bufferPos 3 and bufferLen 16, velIndex is -3 and the
		/// sample pairs are 13→14, 14→15, 15→0, 0→1 and 1→2. Steps shorter than 1e-5 s are clamped
		/// to avoid dividing by zero. Rotation deltas are wrapped to ±180°, zeroed under 1°, and
		/// converted to rad/s. Vertical speed is then scaled by 1.2. An empty buffer throws with
		/// zero velocity.
		/// </summary>
		void ApplyThrowPhysics()
		{
			var velocity = new Vector3();
			var angularVelocity = new Vector3();

			const int nAverages = 6;
			int velIndex = bufferPos - nAverages;
			if (bufferLen == 0)
			{
				velocity = new Vector3(0.0f, 0.0f, 0.0f);
				angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
			}
			else
			{
				for (int i = 1; i < nAverages; i++)
				{
					int second = GetCircleBufferIndex(velIndex + i - 1, bufferLen);
					int first = GetCircleBufferIndex(velIndex + i, bufferLen);
					float timeElapsed = timesBuffer[first] - timesBuffer[second];
					if (timeElapsed < 0.00001f)
						timeElapsed = 0.00001f;

					Vector3 vel = velBuffer[first] - velBuffer[second];
					vel = vel / timeElapsed;
					velocity += vel;

					Quaternion changeInRotation = rotBuffer[first] * Quaternion.Inverse(rotBuffer[second]);
					Vector3 angVel = changeInRotation.eulerAngles;
					angVel = new Vector3(Mathf.DeltaAngle(0, angVel.x), Mathf.DeltaAngle(0, angVel.y), Mathf.DeltaAngle(0, angVel.z));
					float mag = angVel.magnitude;
					float zeroV = 1f;
					if (mag > -zeroV && mag < zeroV)
					{
						angVel = Vector3.zero;
					}
					angularVelocity += angVel * Mathf.Deg2Rad / timeElapsed;
				}

				velocity /= nAverages;
				angularVelocity /= nAverages;

				velocity.y *= 1.2f;
			}

			rb.velocity = velocity;
			rb.angularVelocity = angularVelocity;
			OnThrown?.Invoke(this);
		}

		/// <summary>
		/// C# % keeps the dividend's sign, so negative positions are shifted up; for example, -3
		/// with len 16 becomes 13. len must be nonzero, which the caller guarantees by checking
		/// bufferLen first.
		/// </summary>
		int GetCircleBufferIndex(int pos, int len)
		{
			pos = pos % len;
			if (pos < 0)
				pos += len;
			return pos;
		}

		/// <summary>
		/// When serialize is false, nothing is read or written. The writer sends local position,
		/// then rotation, only on frames where movedFlag is set, and clears the flag; the reader
		/// takes both values in that order.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (!serialize)
				return;

			if (stream.IsWriting)
			{
				if (movedFlag)
				{
					movedFlag = false;
					stream.SendNext(transform.localPosition);
					stream.SendNext(transform.localRotation);
				}
			}
			else if (stream.IsReading)
			{
				var pos = (Vector3)stream.ReceiveNext();
				var rot = (Quaternion)stream.ReceiveNext();

				transform.SetLocalPositionAndRotation(pos, rot);
			}
		}

		/// <summary>
		/// Raises OnGrabStatusChanged directly without updating grabbingHands, so IsGrabbing can
		/// disagree with the reported status.
		/// </summary>
		public void CallOnGrabStatusChanged(HandId handId, bool isGrabbing)
		{
			OnGrabStatusChanged?.Invoke(this, handId, isGrabbing);
		}
		
		/// <summary>
		/// Runs OnGrabMove subscribers for the target pose and discards their handled flag. Unlike
		/// GrabUpdate, it does not move the transform, catch exceptions or set movedFlag.
		/// </summary>
		public void CallOnGrabMove(HandId handId, Transform target)
		{
			if (OnGrabMove != null)
			{
				var discardedMoveHandled = false;
				OnGrabMove(this, handId, target.position, target.rotation, ref discardedMoveHandled);
			}
		}
		
		/// <summary>
		/// Forwards with a caller-chosen sender and leaves the handled result in the caller's
		/// variable.
		/// </summary>
		public void CallOnGrabMove(Grabbable who, HandId handId, Vector3 pos, Quaternion rot, ref bool moveHandled)
		{
			OnGrabMove?.Invoke(who, handId, pos, rot, ref moveHandled);
		}
	}
}
