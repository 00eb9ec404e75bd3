// Engine run-time part (the hobby shop's books and boombox): the book with its page content and the canvas that renders it
// (BookContentData, BookDynamicTextureCanvasData), the boombox's cassette, buttons and hatch, as blank art at made-up places;
// and, for the book, the part the renderer plays: what its material shows (open, page) is written to the log.
using System.Linq;
using Bowser;
using Bowser.GameIntegration;
using TMPro;
using UnityEngine;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class LoungeBooks
    {
        /// <summary>The made-up content of the shop's one book: a left and a right page per spread.</summary>
        static readonly string[][] s_Spreads =
        {
            new[] { "Tips and tricks", "Grab a hero and put it on a tile to move it." },
            new[] { "Drop a hero on an enemy to attack it.", "Roll the die: a hit deals the damage." },
            new[] { "Open the chests for gold.", "Spend the gold in the shop between floors." },
        };

        public static void Build(GameStateHobbyShopData data, GameObject shop)
        {
            Books(data, shop);
            Boombox(data.boomboxData, shop);
        }

        /// <summary>
        /// One book (BookTipsAndTricks) lying on a table ahead and to the left of the spawn, where a hand holds it up to the head, its spine along its z axis, its pages to
        /// its left (-x) and right (+x), a page corner grabbable at each side; its content is three spreads of two texts.
        /// </summary>
        static void Books(GameStateHobbyShopData data, GameObject shop)
        {
            var id = BookId.BookTipsAndTricks;
            var content = (BookContentData)data.bookContentData;
            var canvas = PrefabRoot("BookCanvas");
            var canvasData = Add<BookDynamicTextureCanvasData>(canvas);
            canvasData.contentCamera = Add<Camera>(Obj("ContentCamera", canvas));
            canvasData.renderingSlots = Enumerable.Range(0, 3).Select(i => Add<RectTransform>(Rect("slot" + i, canvas))).ToArray();
            Prefab(canvas);
            content.canvasDataPrefab = canvasData;
            var holder = Obj("Content" + id, content.gameObject);
            var spreads = s_Spreads.Select((pages, i) =>
            {
                var spread = Rect("Spread" + i, holder, false);
                Add<TextMeshProUGUI>(Rect("LeftPage", spread)).text = pages[0];
                Add<TextMeshProUGUI>(Rect("RightPage", spread)).text = pages[1];
                return spread;
            }).ToArray();
            content.bookReferences = new[] { new BookContentData.BookIdContentData { bookId = id, content = spreads } };

            var go = Obj(id.ToString(), shop, false);
            go.transform.position = new Vector3(-0.4f, 1f, 0.4f);
            var book = Add<BookData>(go);
            book.bookId = id;
            book.resetPageOnClose = true;
            // The book is grabbed as a whole: its grabbable and collider (the closed book, over its right half) are on its object.
            book.bookGrabbable = Add<Bowser.Core.GrabbableData>(go);
            var box = Add<BoxCollider>(go);
            box.center = new Vector3(0.1f, 0f, 0f);
            box.size = new Vector3(0.2f, 0.05f, 0.28f);
            Lounge.Deep(book.bookGrabbable, go, 1);
            Lounge.Deep(book, go, 0);
            // What BookHandler makes on the first opening (the material instance, the page texture) and the holder's head it
            // takes on a grab start out empty, as the scene leaves them.
            book.material = null;
            book.pageTexture = null;
            book.holderAvatarHead = null;
            book.meshRenderer.sharedMaterial = Blank("BookMaterial");
            book.rightCornerGrabbable.transform.localPosition = new Vector3(0.18f, 0f, -0.12f);
            book.leftCornerGrabbable.transform.localPosition = new Vector3(-0.18f, 0f, -0.12f);
            data.booksData = new[] { book };
            data.objectVisibilityData = data.objectVisibilityData.Append(book.bookVisibility).ToArray();
            go.SetActive(true);
            new BookScreen(book).Attach();
        }

        /// <summary>
        /// The boombox on a table 1 m to the right of the spawn: its hatch and the cassette's place inside at its centre, its play
        /// and eject buttons beside them; the cassette lies beside it. Made up: the drop distance, the hatch's speed, the ambience.
        /// </summary>
        static void Boombox(BoomboxData boombox, GameObject shop)
        {
            // The shop's ambience (the boombox's default playlist) plays a blank song of two minutes, over and over.
            var ambience = shop.GetComponentInChildren<DarkTonic.MasterAudio.MasterAudio>().musicPlaylists.First(p => p.playlistName == boombox.defaultPlaylistName);
            var song = AudioClip.Create("HobbyShopAmbience", 44100 * 120, 2, 44100, false);
            ambience.MusicSettings.Add(new DarkTonic.MasterAudio.MusicSetting { songName = song.name, clip = song });
            boombox.transform.position = new Vector3(1f, 1f, 0.5f);
            boombox.playButton.transform.localPosition = new Vector3(0.1f, 0.1f, 0f);
            boombox.ejectButton.transform.localPosition = new Vector3(-0.1f, 0.1f, 0f);
            boombox.maxDropCassetteDistance = 0.2f;
            boombox.hatchSpeed = 90f;
            // The cassette is grabbed as a whole (BoomboxHandler measures the cassette's own position to the hatch): its
            // grabbable and collider are on its own object.
            foreach (var cassette in boombox.activeCassettes)
            {
                Object.DestroyImmediate(cassette.grabbableData.gameObject);
                var go = cassette.gameObject;
                var grabbable = Add<Bowser.Core.GrabbableData>(go);
                grabbable.rigidBody = cassette.rigidBody;
                Lounge.Deep(grabbable, go, 2);
                cassette.grabbableData = grabbable;
                Add<BoxCollider>(go).size = new Vector3(0.1f, 0.02f, 0.07f);
                go.transform.position = boombox.transform.position + new Vector3(0.4f, 0f, 0f);
            }
        }

        /// <summary>
        /// What the book shows, as the display would draw it: its material's opening (_Open), the spread it turns to (_Progress)
        /// of its total (_TotalPages) and, on the texture it shows (_PaperContent), the texts of that spread's rendering slot as
        /// its canvas last rendered them. Written as "[book] NAME ..." when the book opens, closes or settles on another page.
        /// </summary>
        sealed class BookScreen
        {
            readonly BookData book;
            string shown = "closed";

            public BookScreen(BookData book) => this.book = book;

            public void Attach() => EngineLoop.BeforeUpdate += Show;

            void Show()
            {
                if (book == null) { EngineLoop.BeforeUpdate -= Show; return; }
                var material = book.material;
                if (material == null) return;
                float open = material.GetFloat("_Open"), progress = material.GetFloat("_Progress");
                int page = Mathf.RoundToInt(progress);
                string now;
                if (open <= 0f) now = "closed";
                else if (Mathf.Abs(progress - page) > 0.01f) return;
                else now = $"open, page {page + 1}/{material.GetFloat("_TotalPages")}: {Page(material.GetTexture("_PaperContent"), page)}";
                if (now == shown) return;
                shown = now;
                Debug.Log($"[book] {book.name} {now}");
            }

            /// <summary>The texts in the slot of that spread, on the canvas whose camera renders into the texture.</summary>
            static string Page(Texture texture, int spread)
            {
                var canvas = Object.FindObjectsOfType<BookDynamicTextureCanvasData>().FirstOrDefault(c => texture != null && c.contentCamera.targetTexture == texture);
                var slot = canvas == null ? null : canvas.currentPageSpreads[spread % canvas.renderingSlots.Length];
                if (slot == null) return "(nothing rendered)";
                return string.Join(" | ", slot.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            }
        }
    }
}
