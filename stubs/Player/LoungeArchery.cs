// Engine run-time part (the hobby shop's archery range): the four bows on their shelf, the arrow prefab of the arrow pool and
// the target with its score rings and distance lines; blank art, a made-up layout and made-up scoring values.
using UnityEngine;
using static Player.Build;
using Archery = Bowser.ArcheryMinigame;

namespace Player
{
    public static class LoungeArchery
    {
        /// <summary>
        /// The range (made up): the bows stand 2 m to the left of the spawn, 3 m ahead, 0.5 m apart (the laser aimed at one
        /// passes clear of the others) and side by side facing the target 8 m further left (away from every other part of the
        /// shop), so each bow's arrows land on their own part of it; the target's centre is at the bows' height, across from the
        /// middle of the row.
        /// </summary>
        static readonly Vector3 Shelf = new Vector3(-2f, 1.2f, 3f), Target = new Vector3(-10f, 1.2f, 3.75f);

        /// <summary>Builds the archery parts of the shop's data (after Lounge.Deep filled it with blank parts).</summary>
        public static void Build(Component data, GameObject shop)
        {
            var game = (Bowser.ArcheryMinigameData)Get(data, "archeryMinigameData");
            // The target: its centre faces the shooters; the collider the arrows score on carries the name ArrowHandler looks for.
            game.targetCenter.position = Target;
            game.targetCenter.rotation = Quaternion.LookRotation(Vector3.right);
            var target = Obj("BowTargetCollider", game.gameObject);
            target.transform.SetPositionAndRotation(Target, game.targetCenter.rotation);
            Add<BoxCollider>(target).size = new Vector3(2f, 2f, 0.1f);
            // The distance lines run across the range through the target, on the ground.
            game.baseScoreLine.SetPositionAndRotation(new Vector3(Target.x, 0f, Target.z), Quaternion.LookRotation(Vector3.forward));
            game.scoreRings = new[] { Ring(0.15f, 10), Ring(0.3f, 8), Ring(0.5f, 6), Ring(0.75f, 4), Ring(1f, 2) };
            game.distanceMultipliers = new[] { Line(4f, 1), Line(8.5f, 2), Line(13f, 3) };

            var handler = (Bowser.ArrowHandlerData)Get(data, "arrowHandlerData");
            handler.arrowPrefab = Arrow();
            handler.poolSize = 8;
            handler.poolGrowthCount = 2;
            handler.arrowHitEffects = new[] { "ArrowHitRed", "ArrowHitBlue", "ArrowHitGreen", "ArrowHitYellow" };
            handler.arrowDestroyEffect = "ArrowDestroy";

            var bows = new Bowser.GameIntegration.BowData[Archery.BOW_COUNT];
            for (int i = 0; i < bows.Length; i++) bows[i] = Bow((Archery.BowColor)i, Shelf + Vector3.forward * 0.5f * i, shop);
            Set(data, "bowData", bows);
        }

        static Bowser.ArcheryMinigameData.ScoreRing Ring(float radius, int score) => new Bowser.ArcheryMinigameData.ScoreRing { radiusFromCenter = radius, score = score };
        static Bowser.ArcheryMinigameData.DistanceMultiplier Line(float distance, int multiplier) => new Bowser.ArcheryMinigameData.DistanceMultiplier { distanceFromBaseLine = distance, multiplier = multiplier };

        /// <summary>
        /// A bow (named Bow + its colour, e.g. BowRed): grabbed as a whole by its grip collider; its string rests 0.2 m behind
        /// the grip (minPull, the string and the string's grabbable) and is fully drawn at maxPull, 0.7 m behind.
        /// </summary>
        static Bowser.GameIntegration.BowData Bow(Archery.BowColor color, Vector3 position, GameObject shop)
        {
            var go = Obj("Bow" + color, shop, false);
            go.transform.SetPositionAndRotation(position, Quaternion.LookRotation(Vector3.left));
            var bow = (Bowser.GameIntegration.BowData)Add(go, "Bowser.GameIntegration.BowData");
            bow.bowColor = color;
            bow.fireVelocityFactor = 160f;
            var body = Add<Rigidbody>(go);
            body.isKinematic = true;
            var grip = Add<BoxCollider>(go);
            grip.size = new Vector3(0.05f, 0.6f, 0.05f);
            bow.bowColliders = new Collider[] { grip };
            bow.animator = Add<Animator>(go);
            bow.grabbable = Add<Bowser.Core.GrabbableData>(go);
            bow.grabbable.rigidBody = body;
            Lounge.Deep(bow.grabbable, go, 2);
            bow.minPull = Point("minPull", go, 0.2f);
            bow.maxPull = Point("maxPull", go, 0.7f);
            bow.stringOrigin = Point("stringOrigin", go, 0.2f);
            bow.stringTransform = Point("stringTransform", go, 0.2f);
            var stringGrab = Point("stringGrabbable", go, 0.2f).gameObject;
            Add<BoxCollider>(stringGrab).size = Vector3.one * 0.08f;
            bow.stringGrabbable = Add<Bowser.Core.GrabbableData>(stringGrab);
            Lounge.Deep(bow.stringGrabbable, stringGrab, 2);
            Lounge.Deep(bow, go, 1);
            go.SetActive(true);
            return bow;
        }

        static Transform Point(string name, GameObject bow, float behind)
        {
            var t = Obj(name, bow).transform;
            t.localPosition = Vector3.back * behind;
            return t;
        }

        /// <summary>
        /// The arrow prefab of the arrow pool: its nock at the root, 0.7 m long along its forward axis (the tip), its centre of
        /// mass 0.45 m along; a networked, grabbable rigidbody with one collider along its shaft; a material and trail colour per bow.
        /// </summary>
        static Bowser.ArrowData Arrow()
        {
            var go = PrefabRoot("Arrow");
            var arrow = Add<Bowser.ArrowData>(go);
            var entry = Add<Bowser.BowserPhotonPrefabPoolEntry>(go);
            entry.primaryComponent = arrow;
            arrow.poolEntry = entry;
            arrow.photonView = Add<Photon.Pun.PhotonView>(go);
            arrow.photonObservableProxy = Add<Bowser.PhotonObservableProxy>(go);
            arrow.transformView = Add<Bowser.Core.BowserPhotonTransformView>(go);
            arrow.rigidbodyView = Add<Photon.Pun.PhotonRigidbodyView>(go);
            arrow.arrowRigidbody = Add<Rigidbody>(go);
            arrow.arrowRigidbody.isKinematic = true;
            var shaft = Add<BoxCollider>(go);
            shaft.center = new Vector3(0f, 0f, 0.35f);
            shaft.size = new Vector3(0.02f, 0.02f, 0.7f);
            arrow.arrowRenderer = Add<MeshRenderer>(go);
            arrow.arrowColorMaterials = new[] { Blank("ArrowRed"), Blank("ArrowBlue"), Blank("ArrowGreen"), Blank("ArrowYellow") };
            arrow.trailColors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
            arrow.grabbable = Add<Bowser.Core.GrabbableData>(go);
            arrow.grabbable.rigidBody = arrow.arrowRigidbody;
            Lounge.Deep(arrow.grabbable, go, 2);
            arrow.arrowTransform = go.transform;
            arrow.arrowTip = Obj("arrowTip", go).transform;
            arrow.arrowTip.localPosition = Vector3.forward * 0.7f;
            arrow.centerOfMass = Obj("centerOfMass", go).transform;
            arrow.centerOfMass.localPosition = Vector3.forward * 0.45f;
            arrow.rayCastLength = 0.5f;
            arrow.stuckAdjustTime = 0.2f;
            Lounge.Deep(arrow, go, 1);
            return Prefab(go).GetComponent<Bowser.ArrowData>();
        }
    }
}
