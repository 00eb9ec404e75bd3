using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Handles rendering pages into a book texture.
    /// Book use external render texture.
    /// </summary>
    public class BookContentHandler
    {
        /// <summary>
        /// One pending render request per book; forceRender skips the visibility and rate checks,
        /// and forceFullLayout skips the single-page fast path.
        /// </summary>
        private struct BookRenderInfo
        {
            public BookId bookId;
            public RenderTexture texture;
            public int pageSpread;
            public ObjectVisibilityData visibility;
            public bool forceRender;
            public bool forceFullLayout;
        }

        /// <summary>
        /// Per-book state: the book's page spread objects, its own canvas instance, and the last
        /// spread rendered (-1 until the first render).
        /// </summary>
        public class BookReferenceData
        {
            public GameObject[] content;
            public BookDynamicTextureCanvasData canvasData;
            public int oldPageSpread;
        }

        BookContentData bookContentData;
        readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
        float blockBookRenderUntilTime;
        bool isRenderQueueRunning;

        List<BookRenderInfo> bookRenderInfoList;
        Dictionary<int, BookReferenceData> bookIdToReferenceData;

        public BookContentHandler(BookContentData bookContentData)
        {
            this.bookContentData = bookContentData;

            bookRenderInfoList = new List<BookRenderInfo>();
            bookIdToReferenceData = new Dictionary<int, BookReferenceData>();

            Transform parent = bookContentData.transform;

            // Create book dynamic texture canvas instance (and child holders for book contents)

            for (int i = bookContentData.bookReferences.Length - 1; i >= 0; i--)
            {
                // Create canvas instance

                var bookDynamicTextureCanvas = UnityEngine.Object.Instantiate(bookContentData.canvasDataPrefab,
                    new Vector3(i, -10, 0), Quaternion.identity, parent);

                // The camera stays off so that it only draws through the explicit Render() call,
                // into whichever texture the request supplied.
                bookDynamicTextureCanvas.contentCamera.gameObject.SetActive(false); // Will be enabled only when rendering

                // Setup book reference data

                BookContentData.BookIdContentData canvasRef = bookContentData.bookReferences[i];

                var bookReferenceData = new BookReferenceData()
                {
                    canvasData = bookDynamicTextureCanvas,
                    content = canvasRef.content,
                    oldPageSpread = -1
                };

                // Keyed by the int value of BookId; a later entry with the same id replaces an
                // earlier one.
                bookIdToReferenceData[(int)canvasRef.bookId] = bookReferenceData;
            }
        }

        /// <summary>
        /// Schedule a render request for specific book.
        /// </summary>
        public void RequestRenderPages(BookId bookId, RenderTexture texture, ObjectVisibilityData bookVisibility, int pageSpread, bool forcePassRenderCheck = false)
        {
            // Checked before adding, because the queue coroutine runs until the list is empty;
            // starting it only on an empty-to-non-empty change while it is not already running
            // keeps one coroutine running at a time.
            bool wasEmpty = bookRenderInfoList.Count == 0;

            var newBookRenderInfo = new BookRenderInfo
            {
                bookId = bookId,
                visibility = bookVisibility,
                texture = texture,
                pageSpread = pageSpread,
                forceRender = forcePassRenderCheck,
                forceFullLayout = forcePassRenderCheck
            };

            // Look for existing book render request and update it if found

            bool alreadyCached = false;

            // Requests for the same book are merged, so the queue never holds more than one entry
            // per book and only the latest spread is drawn.
            for (int i = 0, count = bookRenderInfoList.Count; i < count; i++)
            {
                BookRenderInfo bookRenderInfo = bookRenderInfoList[i];

                if (bookRenderInfo.bookId == bookId)
                {
                    if (bookRenderInfo.forceRender)
                    {
                        // Once we've forced render, ignore any subsequent non-forced renders as the book hasn't progressed enough
                        newBookRenderInfo.forceRender = true;
                    }

                    // Always do a full layout for caching
                    newBookRenderInfo.forceFullLayout = true;

                    // Cache new book render info
                    bookRenderInfoList[i] = newBookRenderInfo;
                    // A merged request may skip intermediate spreads, so the single-page path
                    // cannot be trusted and a full layout is forced.
                    alreadyCached = true;
                    break;
                }
            }

            if (!alreadyCached)
            {
                bookRenderInfoList.Add(newBookRenderInfo);
            }

            // Start render queue if not already running

            if (wasEmpty && !isRenderQueueRunning)
            {
                isRenderQueueRunning = true;
                bookContentData.StartCoroutine(ProcessRenderQueue());
            }
        }

        public void CancelBookRenderRequests(BookId bookId)
        {
            // Only one entry is removed, which is enough because RequestRenderPages keeps at most
            // one entry per book.
            for (int i = bookRenderInfoList.Count - 1; i >= 0; i--)
            {
                if (bookRenderInfoList[i].bookId == bookId)
                {
                    bookRenderInfoList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Renders at most one request per pass and then waits for the end of frame, spreading
        /// camera renders across frames. The loop exits once the list is empty, and the next
        /// request starts it again.
        /// </summary>
        IEnumerator ProcessRenderQueue()
        {
            while (bookRenderInfoList.Count > 0)
            {
                float currentTime = Time.time;

                // Check if focused book exists
                bool doesFocusedBookExist = false;
                // The count is captured before either loop; the inner loop removes an entry and
                // breaks straight away, so the captured count is never used after a removal.
                int count = bookRenderInfoList.Count;
                for (int i = (count - 1); i >= 0; i--)
                {
                    BookRenderInfo request = bookRenderInfoList[i];
                    if (request.visibility.isInFocus)
                    {
                        doesFocusedBookExist = true;
                        break;
                    }
                }

                // Find book that passes all checks
                for (int i = count - 1; i >= 0; i--)
                {
                    BookRenderInfo bookRenderInfo = bookRenderInfoList[i];

                    bool withinUpdateDelay = !bookContentData.limitBookContentUpdateEnabled || currentTime > blockBookRenderUntilTime;
                    bool visibilityChecksPassed = bookRenderInfo.visibility.passAllChecks;

                    // If a focused book exists, force flushing that of the rest
                    if (doesFocusedBookExist)
                    {
                        // While any request is in focus, only focused requests pass, so a held
                        // book is not held back behind other visible books.
                        visibilityChecksPassed = bookRenderInfo.visibility.isInFocus;
                    }

                    // Forced requests bypass both the rate limit and the visibility checks.
                    if (bookRenderInfo.forceRender || (withinUpdateDelay && visibilityChecksPassed))
                    {
                        // Reset flush timer if enabled
                        if (bookContentData.limitBookContentUpdateEnabled)
                        {
                            // With limiting on, e.g. rate 0.5 at time 10, no non-forced render is
                            // allowed until after 10.5, whichever book asks.
                            blockBookRenderUntilTime = currentTime + bookContentData.limitBookContentUpdateRate;
                        }

                        // Execute first render request in list
                        bookRenderInfoList.RemoveAt(i);

                        // Can we do a fast single page render or do a full re-layout?
                        var bookId = (int)bookRenderInfo.bookId;
                        var bookReferenceData = bookIdToReferenceData[bookId];
                        int oldPageSpread = bookReferenceData.oldPageSpread;
                        // Example: old spread 3, new spread 4 gives a difference of 1 and takes
                        // the single-page path; old spread -1 (never rendered), new spread 2 gives
                        // a difference of 3 and forces a full layout.
                        int spreadDifference = Mathf.Abs(oldPageSpread - bookRenderInfo.pageSpread);

                        if (bookRenderInfo.pageSpread == 0 || bookRenderInfo.forceFullLayout || spreadDifference > 1)
                        {
                            yield return RenderAllPagesInternal(bookRenderInfo.bookId, bookRenderInfo.texture, bookRenderInfo.pageSpread);
                        }
                        else
                        {
                            yield return RenderNextPageInternal(bookRenderInfo.bookId, bookRenderInfo.texture,
                                bookRenderInfo.pageSpread, oldPageSpread);
                        }

                        // Stored after the render coroutine finishes, so the next request measures
                        // its difference against what is actually in the slots.
                        bookReferenceData.oldPageSpread = bookRenderInfo.pageSpread;

                        break;
                    }
                }

                yield return waitForEndOfFrame;
            }

            isRenderQueueRunning = false;
        }

        IEnumerator RenderAllPagesInternal(BookId bookId, RenderTexture texture, int pageSpread)
        {
            FillAllPageRenderSlots(bookId, pageSpread);

            var canvas = GetBookReferenceById(bookId).canvasData;

            canvas.contentCamera.targetTexture = texture;
            // Content must get one frame to run its layout and text updates before the camera
            // captures it.
            yield return waitForEndOfFrame; // Wait for update loops on all text

            canvas.contentCamera.Render();
        }

        IEnumerator RenderNextPageInternal(BookId bookId, RenderTexture texture, int newPageSpread, int oldPageSpread)
        {
            // Places the page one step further in the direction of the flip: old 3, new 4 loads
            // spread 5; old 4, new 3 loads spread 2. The spreads either side of the new spread are
            // already in the slots from earlier renders.
            int nextSpreadIndex = newPageSpread + (newPageSpread - oldPageSpread);

            AddPageToRenderSlot(bookId, nextSpreadIndex);

            var canvas = GetBookReferenceById(bookId).canvasData;

            canvas.contentCamera.targetTexture = texture;
            yield return waitForEndOfFrame; // Wait for update loops on current page

            canvas.contentCamera.Render();
        }

        /// <summary>
        /// Fill render slots to prepare for a complete re-layout
        /// </summary>
        void FillAllPageRenderSlots(BookId bookId, int pageSpreadIndex)
        {
            // Loads the current spread and its two neighbours. With three slots and index % 3,
            // these three consecutive spreads always land in different slots.
            AddPageToRenderSlot(bookId, pageSpreadIndex);
            AddPageToRenderSlot(bookId, pageSpreadIndex + 1);
            AddPageToRenderSlot(bookId, pageSpreadIndex - 1);
        }

        void AddPageToRenderSlot(BookId bookId, int nextPageSpreadIndex)
        {
            var bookReference = GetBookReferenceById(bookId);
            var content = bookReference.content;
            var canvas = bookReference.canvasData;

            // Ensure index is within valid bounds
            if (nextPageSpreadIndex < 0 || nextPageSpreadIndex >= content.Length)
            {
                // Out-of-range neighbours, such as -1 at the first spread or Length at the last,
                // are skipped silently.
                return;
            }

            var currentPageSpreads = canvas.currentPageSpreads;
            // Slot selection by modulo: with 3 slots, spread 5 goes to slot 2 and replaces spread
            // 2 or 8 if either is there.
            int slotIndex = nextPageSpreadIndex % canvas.renderingSlots.Length;
            Transform targetSlot = canvas.renderingSlots[slotIndex];

            // Get transform of new page spread content
            Transform newPageSpread = content[nextPageSpreadIndex].transform;

            // Get transform of spread content already in slot
            Transform oldPageSpread = currentPageSpreads[slotIndex];

            // If old content exists, return it to this content handler
            if (oldPageSpread != null)
            {
                oldPageSpread.gameObject.SetActive(false);
                // The displaced spread is deactivated and moved back under the handler's object,
                // so it no longer draws in the slot.
                oldPageSpread.SetParent(bookContentData.transform, false);
            }

            // Reposition new spread
            newPageSpread.SetParent(targetSlot, false);
            newPageSpread.localPosition = Vector3.zero;
            newPageSpread.localScale = Vector3.one;
            newPageSpread.gameObject.SetActive(true);

            currentPageSpreads[slotIndex] = newPageSpread;
        }

        BookReferenceData GetBookReferenceById(BookId bookId)
        {
            BookReferenceData bookReferenceData;
            if (bookIdToReferenceData.TryGetValue((int)bookId, out bookReferenceData))
            {
                return bookReferenceData;
            }
            throw new Exception($"BookReferenceData not setup for BookId '{bookId}'");
        }

        public int GetTotalPages(BookId bookId)
        {
            var bookReferenceData = this.GetBookReferenceById(bookId);
            return bookReferenceData.content.Length;
        }

        public void PreloadBookPages(BookId bookId)
        {
            bookContentData.StartCoroutine(this.PreloadBookPagesInternal(bookId));
        }

        /// <summary>
        /// Activates all pages for one frame and then hides them again, so their content
        /// initialises before the book is first opened.
        /// </summary>
        IEnumerator PreloadBookPagesInternal(BookId bookId)
        {
            this.SetBookContentActive(bookId, true);

            yield return this.waitForEndOfFrame;

            this.SetBookContentActive(bookId, false);
        }

        void SetBookContentActive(BookId bookId, bool active)
        {
            var contentItems = this.GetBookReferenceById(bookId).content;
            if (contentItems == null || contentItems.Length == 0)
            {
                return;
            }

            foreach (var t in contentItems)
            {
                t.SetActive(active);
            }

            // Assumes every page shares the first page's parent as a common holder.
            contentItems[0].transform.parent.gameObject.SetActive(active); // Content holder
        }
    }
}
