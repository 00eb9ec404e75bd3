/*
 * Drives every book's behaviour from grabs, hand motion and network updates. The constructor
 * subscribes per-book grab handlers and keeps each delegate so Stop can remove them. Tick turns a
 * held corner's hand angle into flip progress and the holder's head angle into an opening amount.
 * SetOpen creates the material and render texture on first use. SetPage asks BookContentHandler to
 * render spreads into that texture. The owner streams page and progress through Photon
 * serialization and sends a catch-up RPC to each player who joins.
 */
using Bowser.Core;
using Bowser.GameIntegration;
using Photon.Pun;
using Photon.Realtime;
using System;
using UnityEngine;
using MotherbrainBowserTracking = Bowser.GameIntegration.MotherbrainBowserTracking;

namespace Bowser
{
    /// <summary>
    /// Handles book rendering, flipping pages, opening and flipping with grab.
    /// </summary>
    public class BookHandler : IBowserPunObservable
    {
        /// <summary>
        /// Shader property names on the book material. CreateBookVisuals, SetOpen and
        /// SetPageFlipProgress write them.
        /// </summary>
        const string Material_TotalPages = "_TotalPages";
        const string Material_Progress = "_Progress";
        const string Material_Open = "_Open";
        const string Material_PaperContent = "_PaperContent";

        BookContentHandler bookContentHandler;
        GrabbableHandler grabbableHandler;
        NetworkManager networkManager;
        MotherbrainBowserTracking tracking;
        LocalPlayer localPlayer;

        BookData[] booksData;

        // Event handlers, one per book
        ILocalGrabEvents.OnGrabEndHandler[] onRightPageGrabEnd;
        ILocalGrabEvents.OnGrabEndHandler[] onLeftPageGrabEnd;
        ILocalGrabEvents.OnGrabEndHandler[] onBookGrabEnd;
        ILocalGrabEvents.OnGrabBeginHandler[] onBookGrabBegin;
        GrabbableData.OnRemoteGrabBeginHandler[] onRemoteBookGrabBegin;
        GrabbableData.OnRemoteGrabEndHandler[] onRemoteBookGrabEnd;
        Action<Collider, Collider> onInteractionAreaExit;

        public BookHandler(BookData[] booksData, BookContentHandler bookContentHandler, GrabbableHandler grabbableHandler, NetworkManager networkManager,
            MotherbrainBowserTracking tracking, LocalPlayer localPlayer)
        {
            this.booksData = booksData;
            this.tracking = tracking;
            this.localPlayer = localPlayer;
            this.networkManager = networkManager;
            this.bookContentHandler = bookContentHandler;
            this.grabbableHandler = grabbableHandler;

            // Every handler array is indexed like booksData. Keeping each lambda lets Stop remove
            // that exact delegate, because removing a newly created lambda would not match the
            // subscribed one.
            onRightPageGrabEnd = new ILocalGrabEvents.OnGrabEndHandler[booksData.Length];
            onLeftPageGrabEnd = new ILocalGrabEvents.OnGrabEndHandler[booksData.Length];
            onBookGrabEnd = new ILocalGrabEvents.OnGrabEndHandler[booksData.Length];
            onBookGrabBegin = new ILocalGrabEvents.OnGrabBeginHandler[booksData.Length];
            onRemoteBookGrabBegin = new GrabbableData.OnRemoteGrabBeginHandler[booksData.Length];
            onRemoteBookGrabEnd = new GrabbableData.OnRemoteGrabEndHandler[booksData.Length];

            for (int i = 0; i < booksData.Length; i++)
            {
                var bookData = booksData[i];

                grabbableHandler.RegisterGrabbableInstance(bookData.bookGrabbable);
                // bookData is a local declared inside the loop body, so each closure captures its
                // own book rather than the last one.
                grabbableHandler.SetOnResetCallback(bookData.bookGrabbable, () => OnBookPositionReset(bookData));

                // The proxy passes bookData back as the instance argument of
                // OnPhotonSerializeView, so one handler serves every book.
                bookData.photonObservableProxy.AddHandlerTarget(this, bookData);

                // Rest positions of the page corners, which OnPageGrabEnd snaps a released corner
                // back to.
                bookData.rightPosition = bookData.rightCornerGrabbable.transform.localPosition;
                bookData.leftPosition = bookData.leftCornerGrabbable.transform.localPosition;

                // Collisions on either cover are forwarded to the book's grabbable.
                bookData.bookBack.onCollisionEnter += bookData.bookGrabbable.OnCollisionEnter;
                bookData.bookFront.onCollisionEnter += bookData.bookGrabbable.OnCollisionEnter;

                // Local and remote grabs both end in OnBookGrabBegin; a local grab supplies the
                // grabber's PlayerData and a remote one supplies the owner's.
                bookData.bookGrabbable.OnGrabBegin += onBookGrabBegin[i] =
                    (g, device) => this.OnBookGrabBegin(bookData, g.PlayerData, device);

                bookData.bookGrabbable.OnRemoteGrabBegin += onRemoteBookGrabBegin[i] =
                    (owner, device) => this.OnBookGrabBegin(bookData, owner, device);

                bookData.bookGrabbable.OnGrabEnd += onBookGrabEnd[i] =
                    (v) => this.OnBookGrabEnd(bookData);

                bookData.bookGrabbable.OnRemoteGrabEnd += onRemoteBookGrabEnd[i] =
                    () => this.OnBookGrabEnd(bookData);

                bookData.rightCornerGrabbable.OnGrabEnd += onRightPageGrabEnd[i] =
                    v => this.OnPageGrabEnd(bookData, bookData.rightCornerGrabbable, bookData.rightPosition);

                bookData.leftCornerGrabbable.OnGrabEnd += onLeftPageGrabEnd[i] =
                    v => this.OnPageGrabEnd(bookData, bookData.leftCornerGrabbable, bookData.leftPosition);

                // The catch-up RPC that BookData receives is handled here.
                bookData.onBookCatchupRPC = OnBookCatchupRPC;

                if (bookData.preloadBookPages)
                {
                    bookContentHandler.PreloadBookPages(bookData.bookId);
                }

                // A book authored as already open builds its visuals now through SetOpen; a closed
                // book waits until something first calls SetOpen.
                if (bookData.opening > 0)
                {
                    SetOpen(bookData, bookData.opening);
                }
            }

            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;
        }

        /// <summary>
        /// Resetting the book's position closes it. With the default closeBookThreshold of 0, this
        /// also raises the close event and cancels pending renders.
        /// </summary>
        void OnBookPositionReset(BookData bookData)
        {
            SetOpen(bookData, 0f);
        }

        /// <summary>
        /// SetPage moves currentPage to the target and requests its render, and the tween then
        /// animates progress from its current fractional value to that page. For example, releasing
        /// at 2.6 targets page 3 and animates 2.6 to 3 over 0.1 s.
        /// </summary>
        void OnBookPageFlip(BookData bookData, int newPage)
        {
            SetPage(bookData, newPage);

            // Play falling page
            bookData.pageFallingTween = LeanTween.value(bookData.progress, bookData.currentPage, 0.1f)
            .setOnUpdate((float progress) =>
            {
                SetPageFlipProgress(bookData, progress);
            })
            .setOnComplete((object o) =>
            {
                bookData.pageFallingTween = -1;
            })
            .setEaseInOutSine().id;

            BowserMotherbrainTriggerHandler.OnBookPageFlip(bookData.transform);
        }

        /// <summary>
        /// The hand and the holder's head are stored for Tick, which uses the head to work out the
        /// opening. Only the owner tracks the grab and marks the book in focus, which makes
        /// BookContentHandler render this book ahead of the others.
        /// </summary>
        void OnBookGrabBegin(BookData bookData, PlayerData ownerPlayerData, RGXR_Device device)
        {
            bookData.bookIsInLeftHand = (device == RGXR_Device.Left);

            bookData.holderAvatarHead = ownerPlayerData.headset;

            if (bookData.photonView.IsMine)
            {
                tracking.TrackBookGrabbed(bookData.bookId);
                bookData.bookVisibility.isInFocus = true;
            }
        }

        void OnBookGrabEnd(BookData bookData)
        {
            // After a drop the book eases closed over 0.1 s. Tick leaves the book alone while this
            // tween runs.
            bookData.bookFallingTween = LeanTween.value(bookData.opening, 0f, 0.1f)
                .setOnUpdate((float opening) => { SetOpen(bookData, opening); })
                .setOnComplete((object o) => { bookData.bookFallingTween = -1; })
                .setEaseInOutSine().id;

            if (bookData.photonView.IsMine)
            {
                tracking.TrackBookDropped(bookData.bookId, bookData.currentPage);
                bookData.bookVisibility.isInFocus = false;
                // The owner snaps progress down to a whole spread without animation, so 2.7
                // becomes 2.
                var roundedProgress = Mathf.Floor(bookData.progress);
                SetPageFlipProgress(bookData, roundedProgress);
            }

            // Any corner still held locally is dropped so the closed book is not left mid-turn.
            if (bookData.leftCornerGrabbable.IsLocallyGrabbed)
            {
                localPlayer.DropGrabbable(bookData.leftCornerGrabbable);
            }

            if (bookData.rightCornerGrabbable.IsLocallyGrabbed)
            {
                localPlayer.DropGrabbable(bookData.rightCornerGrabbable);
            }
        }

        /// <summary>
        /// A released corner returns to its rest spot. If a page is mid-turn and no page-fall tween
        /// is active, the turn completes to the nearest spread: 1.4 falls back to 1 and 1.6 falls
        /// forward to 2.
        /// </summary>
        void OnPageGrabEnd(BookData bookData, GrabbableData grabbable, Vector3 origin)
        {
            grabbable.transform.localPosition = origin;
            var fractional = bookData.progress - Mathf.Floor(bookData.progress);
            var roundedProgress = Mathf.RoundToInt(bookData.progress);
            if ((fractional > 0) && (bookData.pageFallingTween == -1 && !LeanTween.isTweening(bookData.pageFallingTween)))
            {
                OnBookPageFlip(bookData, roundedProgress);
            }
        }

        /// <summary>
        /// Only books this client owns send their page, progress and opening to the newcomer.
        /// </summary>
        void OnPlayerEnteredRoom(Player newPlayer)
        {
            for (int i = 0; i < booksData.Length; i++)
            {
                var bookData = booksData[i];
                if (bookData.photonView.IsMine)
                {
                    bookData.photonView.RPC(nameof(bookData.BowserOnBookCatchupRPC), newPlayer, bookData.currentPage, bookData.progress, bookData.opening);
                }
            }
        }

        void OnBookCatchupRPC(BookData bookData, int currentPage, float progress, float opening)
        {
            // A book whose visuals exist renders the page and sets its material's progress through
            // the setters; without visuals, CreateBookVisuals takes both up from the values below.
            if (bookData.material != null)
            {
                SetPage(bookData, currentPage);
                SetPageFlipProgress(bookData, progress);
            }

            bookData.currentPage = currentPage;
            bookData.opening = opening;
            bookData.progress = progress;

            // An open book goes through SetOpen, which builds visuals if they are missing; that
            // starts a forced render at currentPage and copies progress into the material.
            if (bookData.opening > 0)
            {
                SetOpen(bookData, opening);
                SetPageFlipProgress(bookData, progress);
            }
        }

        /// <summary>
        /// Runs once per book per call. A book is skipped while a page-fall or book-fall tween has
        /// an id that LeanTween still reports as running, so grab input never fights those
        /// animations.
        /// </summary>
        public void Tick()
        {
            var count = booksData.Length;
            for (int i = 0; i < count; i++)
            {
                var bookData = booksData[i];

                var tweenIdNotSet = bookData.pageFallingTween == -1;
                var tweenNotRunning = !LeanTween.isTweening(bookData.pageFallingTween);

                if (tweenIdNotSet || tweenNotRunning)
                {
                    var bookFallingIdNotSet = bookData.bookFallingTween == -1;
                    var bookNotTweening = !LeanTween.isTweening(bookData.bookFallingTween);

                    if (bookFallingIdNotSet || bookNotTweening)
                    {
                        var haveGrabbed = false;
                        var progress = 0f;
                        var handPos = Vector3.zero;

                        // The right corner starts progress at 0 (turning forward) and the left
                        // corner starts it at -1 (turning back), so only one corner is read each
                        // time.
                        if (bookData.rightCornerGrabbable.IsLocallyGrabbed)
                        {
                            haveGrabbed = true;

                            handPos = BowserXR.GetDeviceVector3(bookData.rightCornerGrabbable.IsHeldInLeft ? RGXR_Device.Left : RGXR_Device.Right, RGXR_Vector3.Position);
                        }

                        else if (bookData.leftCornerGrabbable.IsLocallyGrabbed)
                        {
                            haveGrabbed = true;

                            handPos = BowserXR.GetDeviceVector3(bookData.leftCornerGrabbable.IsHeldInLeft ? RGXR_Device.Left : RGXR_Device.Right, RGXR_Vector3.Position);

                            progress = -1;
                        }

                        if (haveGrabbed)
                        {
                            // The hand is taken into book space and flattened onto the page plane,
                            // and its angle from the book's right axis is measured. (1 - cos)/2
                            // maps 0° to 0, 90° to 0.5 and 180° to 1. For example, the left corner
                            // at 90° on page 3 gives -1 + 0.5 + 3 = 2.5.
                            handPos = bookData.transform.InverseTransformPoint(handPos);
                            handPos.z = 0;
                            var angle = Vector3.Angle(handPos, Vector3.right);

                            progress += (1 - Mathf.Cos(Mathf.Clamp(angle, 0, 180) * Mathf.Deg2Rad)) / 2;

                            // A book never set to a page (currentPage -1) shows its first spread, so it turns from there.
                            SetPageFlipProgress(bookData, Mathf.Clamp(progress + Mathf.Max(bookData.currentPage, 0), 0, bookData.pageSpreads - 1));
                        }

                        // Opening follows the book's tilt toward the holder's head: 30° is
                        // subtracted from the angle, which is then clamped to 20..90. A raw angle
                        // of 60° gives 30 and an opening of 1 - 30/90 ≈ 0.67, and 120° or more
                        // gives 0.
                        if (bookData.bookGrabbable.IsGrabbed && bookData.holderAvatarHead != null)
                        {
                            // When the book is grabbed by a player, opening is based on how the book is angled towards their head
                            var bookTransform = bookData.bookGrabbable.transform;
                            var headDir = bookData.holderAvatarHead.position - bookTransform.position;
                            var angle = Mathf.Clamp(Vector3.Angle(headDir, bookTransform.up) - 30, 20, 90);

                            SetOpen(bookData, 1f - angle / 90f);
                        }

                        UpdateCornerColliders(bookData);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes the stored delegates, clears the BookData callbacks and frees each book's
        /// material and texture.
        /// </summary>
        public void Stop()
        {
            networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;

            for (int i = 0; i < booksData.Length; i++)
            {
                var bookData = booksData[i];

                bookData.bookGrabbable.OnRemoteGrabBegin -= onRemoteBookGrabBegin[i];
                bookData.bookGrabbable.OnGrabBegin -= onBookGrabBegin[i];
                bookData.bookGrabbable.OnRemoteGrabEnd -= onRemoteBookGrabEnd[i];
                bookData.bookGrabbable.OnGrabEnd -= onBookGrabEnd[i];
                bookData.rightCornerGrabbable.OnGrabEnd -= onRightPageGrabEnd[i];
                bookData.leftCornerGrabbable.OnGrabEnd -= onLeftPageGrabEnd[i];

                bookData.onBookCatchupRPC = null;
                bookData.onBookPageFlipRPC = null;

                ReleaseBookVisuals(bookData);
            }
        }

        /// <summary>
        /// Changes only the page index and its render request; progress is set separately through
        /// SetPageFlipProgress. The request is not forced, so BookContentHandler merges it with any
        /// request still queued for this book.
        /// </summary>
        void SetPage(BookData bookData, int newPage)
        {
            // Clamp values

            newPage = Mathf.Clamp(newPage, 0, bookData.pageSpreads - 1);

            // Early out if value is the same

            if (newPage == bookData.currentPage)
            {
                return;
            }

            // Request new render
            bookContentHandler.RequestRenderPages(bookData.bookId, bookData.pageTexture, bookData.bookVisibility, newPage);

            // Update value
            bookData.currentPage = newPage;
        }

        private void CancelBookRenderRequests(BookData bookData)
        {
            bookContentHandler.CancelBookRenderRequests(bookData.bookId);
        }

        /// <summary>
        /// Clamped to the range of valid spreads. Without a material, the value is only stored, and
        /// CreateBookVisuals copies it into the material later.
        /// </summary>
        void SetPageFlipProgress(BookData bookData, float newValue)
        {
            // Clamp values

            newValue = Mathf.Clamp(newValue, 0, bookData.pageSpreads - 1);

            // Early out if value is the same

            if (Math.Abs(newValue - bookData.progress) < Mathf.Epsilon)
            {
                return;
            }

            bookData.progress = newValue;

            if (bookData.material != null)
            {
                bookData.material.SetFloat(Material_Progress, newValue);
            }
        }

        /// <summary>
        /// The first call creates the material and texture. The covers rotate by 90° times the
        /// value, and the shader gets the value squared, so 0.5 opening shows as 0.25.
        /// </summary>
        void SetOpen(BookData bookData, float newValue)
        {
            if (bookData.material == null)
            {
                CreateBookVisuals(bookData, bookData.currentPage);
            }

            float oldValue = bookData.opening;
            bookData.opening = newValue;

            bookData.backCover.localEulerAngles = new Vector3(90, 90, 90) + new Vector3(90 * newValue, 0, 0);
            bookData.frontCover.localEulerAngles = new Vector3(-90, -90, 90) + new Vector3(90 * newValue, 0, 0);

            bookData.material.SetFloat(Material_Open, newValue * newValue);

            // The holding hand blends toward the closed-book pose as the book closes: opening 0
            // gives full weight and opening 1 gives none.
            if (bookData.bookGrabbable.IsLocallyGrabbed)
            {
                localPlayer.SetBlendHandGesture(bookData.bookIsInLeftHand, bookData.bookClosedHandPose, 1f - bookData.opening);
            }

            // The close event needs an exact match, which the drop tween gives by ending on 0.
            // Pending renders are then dropped because the closed book no longer shows pages.
            if (oldValue > bookData.closeBookThreshold && newValue == bookData.closeBookThreshold)
            {
                BowserMotherbrainTriggerHandler.OnBookClosed(bookData.transform);

                if (bookData.resetPageOnClose)
                {
                    SetPage(bookData, 0);
                    SetPageFlipProgress(bookData, 0);
                }

                CancelBookRenderRequests(bookData);
            }
            else if (oldValue < bookData.openBookThreshold && newValue >= bookData.openBookThreshold)
            {
                BowserMotherbrainTriggerHandler.OnBookOpened(bookData.transform);
            }
        }

        /// <summary>
        /// A corner is usable only while the local player holds the book and it is more than 0.2
        /// open, and only when the other corner is not grabbed, so one page turn happens at a time.
        /// </summary>
        void UpdateCornerColliders(BookData bookData)
        {
            bookData.rightCornerGrabbable.gameObject.SetActive(bookData.bookGrabbable.IsLocallyGrabbed && bookData.opening > 0.2 && !bookData.leftCornerGrabbable.IsGrabbed);
            bookData.leftCornerGrabbable.gameObject.SetActive(bookData.bookGrabbable.IsLocallyGrabbed && bookData.opening > 0.2 && !bookData.rightCornerGrabbable.IsGrabbed);
        }

        /// <summary>
        /// Builds a 1024x2048 texture if none exists. Reading meshRenderer.material gives this
        /// renderer its own material instance. The first render is forced, so it skips visibility
        /// checks and does a full layout of startPage and its neighbours.
        /// </summary>
        void CreateBookVisuals(BookData bookData, int startPage)
        {
            // Create and initialize render texture

            if (bookData.pageTexture == null || !bookData.pageTexture.IsCreated())
            {
                bookData.pageTexture = new RenderTexture(1024, 2048, 0, RenderTextureFormat.ARGB32);
                bookData.pageTexture.Create();
                bookData.pageTexture.name = "BookTexture " + bookData.GetInstanceID();
            }

            if (bookData.material == null)
            {
                bookData.material = bookData.meshRenderer.material;
            }

            bookContentHandler.RequestRenderPages(bookData.bookId, bookData.pageTexture, bookData.bookVisibility, startPage, true);
            bookData.pageSpreads = bookContentHandler.GetTotalPages(bookData.bookId);

            bookData.material.SetTexture(Material_PaperContent, bookData.pageTexture);
            bookData.material.SetFloat(Material_TotalPages, bookData.pageSpreads);
            
            // Since our pages may already have been rendered, we need to tell the material to flip at the last requested rate, and not 0.
            bookData.material.SetFloat(Material_Progress, bookData.progress);
        }

        /// <summary>
        /// Resets page and progress to 0 and frees the material and render texture, so a later
        /// SetOpen would rebuild both.
        /// </summary>
        void ReleaseBookVisuals(BookData bookData)
        {
            UnityEngine.Object.Destroy(bookData.material);

            bookData.progress = 0f;
            bookData.currentPage = 0;

            if (bookData.material != null)
            {
                UnityEngine.Object.Destroy(bookData.material);
                bookData.material = null;
            }

            if (bookData.pageTexture != null)
            {
                bookData.pageTexture.Release();
                bookData.pageTexture = null;
            }
        }

        /// <summary>
        /// The owner writes currentPage and then progress, and readers take them in the same order.
        /// A reader applies them only while its copy of the book is open, so closed copies ignore
        /// the stream.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            BookData bookData = (BookData)instance;
            if (stream.IsWriting)
            {
                stream.SendNext(bookData.currentPage);
                stream.SendNext(bookData.progress);
            }
            else
            {
                int currentPage = (int)stream.ReceiveNext();
                float progress = (float)stream.ReceiveNext();

                if (bookData.opening > 0)
                {
                    SetPage(bookData, currentPage);
                    SetPageFlipProgress(bookData, progress);
                }
            }
        }
    }
}
