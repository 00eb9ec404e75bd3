// Engine run-time part (the tutorial scene): the objects the Onboarding scene holds, which the game's onboarding code looks up.
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Onboarding
    {
        /// <summary>The tutorial's own pieces: the level's blank bodies (the monsters have the rat's, the summoned ally a hero's).</summary>
        public static void RegisterPrefabs()
        {
            foreach (var enemy in new[] { "OnboardingRat", "Slimeling", "GoblinRanger", "Spider" })
                GameData.Built["Piece_" + enemy] = () => GameData.Find("Piece_Rat");
            GameData.Built["Piece_HeroBot"] = () => GameData.Find("Piece_HeroGuardian");
            GameData.Built["OnboardingImages"] = Images;
        }

        /// <summary>
        /// The tutorial's help images (OnboardingCompositeImageAsset): one image set for every controller type holding a blank
        /// sprite for each image id the steps name (the art is absent).
        /// </summary>
        static Object Images()
        {
            var set = (OnboardingImageAsset)ScriptableObject.CreateInstance(typeof(OnboardingImageAsset));
            set.platforms = new[] { Boardgame.InputControllerType.None };
            var ids = (OnboardingImageAsset.ImageId[])System.Enum.GetValues(typeof(OnboardingImageAsset.ImageId));
            set.images = System.Array.ConvertAll(ids, id => new OnboardingImageAsset.ImageMapping
            {
                id = id,
                image = Sprite.Create(new Texture2D(1, 1) { name = id.ToString() }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)),
            });
            var images = ScriptableObject.CreateInstance<Boardgame.Onboarding.OnboardingCompositeImageAsset>();
            images.name = "OnboardingImages";
            images.compositeAssets = new[] { set };
            return images;
        }

        /// <summary>
        /// A two-tile door of the level's environment (the static piece the grid names by its position): the board piece's
        /// parts, the door interactable (with its animator) with a tile marker on each of its tiles (tile x, y0 and x, y0 + 1). Built inactive and
        /// woken whole, as a loaded scene is.
        /// </summary>
        static void Door(GameObject environment, LevelGrid grid, int x, int y0)
        {
            var door = Obj("Door1x2Tile", environment, false);
            door.transform.localPosition = new Vector3(x + grid.offsetX, 0, y0 + 0.5f + grid.offsetZ);
            Add(door, "Boardgame.BoardPiece.AssembleBoardPiece");
            Set(Add(door, "StaticBoardPiece"), "pieceId", "Door1x2Tile");
            Add<BoxCollider>(door);
            var interactable = Add(door, "Boardgame.Interactable");
            Set(interactable, "type", "Door");
            Set(interactable, "blocksVisibility", true);
            Add<Animator>(Tag(door, "InteractableAnimator"));
            var wobble = Tag(door, "WobbleAnimator");
            Add<Animator>(wobble);
            Add<MeshRenderer>(Tag(wobble, "BodyRenderer")).sharedMaterial = Blank("Door");
            Add<MeshRenderer>(Tag(door, "Baseplate")).sharedMaterial = Blank("DoorBaseplate");
            Tag(wobble, "CharacterHeightMarker").transform.localPosition = new Vector3(0, 1, 0);
            for (int i = 0; i < 2; i++)
                Add(Obj("TileMarker" + i, door), "StaticBoardPieceTileMarker").transform.localPosition = new Vector3(0, 0, i - 0.5f);
            door.SetActive(true);
        }

        static GameObject Tag(GameObject parent, string tag)
        {
            var go = Obj(tag, parent);
            Set(Add(go, "Boardgame.BoardPiece.BoardPieceTag"), "tag", tag);
            return go;
        }

        /// <summary>The desktop tutorial's tile marker (DesktopTutorialHighlightTile finds its parts by name): the bobbing highlight, the line up to the text and the exclamation mark.</summary>
        public static GameObject HighlightTile()
        {
            var root = PrefabRoot("TutorialHighlightTile");
            var canvas = Obj("Canvas", root);
            Obj("TileHighlight", canvas);
            Obj("ExclamationHolder", canvas);
            Add<LineRenderer>(Obj("Line", root)).positionCount = 2;
            return Prefab(root);
        }

        /// <summary>
        /// The Onboarding scene: a level scene (its LevelConfig marks it as the tutorial and holds LevelGrid_Onboarding) with
        /// the tutorial's entry point (OBS_EntryPoint: the first state, the shared text box settings) and the tutorial's images
        /// on the prefab registry (OnboardingManager reads them from there when the player's piece spawns).
        /// </summary>
        public static void Scene(Scene scene)
        {
            Level.LevelScene(scene);
            Set(Object.FindObjectOfType(Type("LevelConfig")), "levelType", "Onboarding");

            var go = Obj("OnboardingEntryPoint");
            var entry = Add(go, "OBS_EntryPoint");
            Set(entry, "firstStateName", "intro");
            Set(entry, "config", GameData.Find("OnboardingConfig"));
            Set(entry, "debug", Add(go, "OBS_Debug"));

            // The VR hold-to-skip view (SkipOnboardingView, isVR): its canvas group, the prompt and countdown texts and the cancel button.
            var skip = Add(Obj("SkipOnboardingViewVR", go), "Boardgame.Onboarding.SkipOnboardingView");
            Set(skip, "isVR", true);
            var canvas = Go(Part(skip, "canvasGroup"));
            foreach (var text in new[] { "skipPromptText", "skipProcessText" }) Add<TMPro.TextMeshPro>(Go(Part(skip, text, null, canvas)));
            Add<BoxCollider>(Go(Part(skip, "buttonCancel", null, Obj("CancelPanel", canvas))));
            Set(entry, "skipOnboardingViewForVR", skip);

            var environment = GameObject.Find("Environment");
            var grid = GameData.Find("LevelGrid_Onboarding") as LevelGrid;
            Door(environment, grid, 11, 7);
            Door(environment, grid, 15, 4);

            var registry = Type("Boardgame.PrefabRegistries.PrefabRegistry").GetProperty("Instance")?.GetValue(null);
            Set(registry, "onboardingImages", GameData.Find("OnboardingImages"));
        }
    }
}
