// Engine run-time part (dice): the DiceRegistry prefab and the dice prefabs it maps, each with what AssembleDice, Dice and their parts read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Dice
    {
        /// <summary>Twelve-sided dice: the types the abilities name (D12_Quick), the one onboarding swaps in, and the anticipation die.</summary>
        static readonly string[] D12Types = { "D12_Quick", "D12_Anticipation", "D12Onboarding" };

        /// <summary>
        /// What each face of a twelve-sided die shows (the prefab's face layout; the code only reads it): one Crit, two Miss, nine Hit.
        /// Order follows D12Normals.
        /// </summary>
        static readonly string[] D12Faces = { "Crit", "Hit", "Hit", "Miss", "Hit", "Hit", "Hit", "Hit", "Miss", "Hit", "Hit", "Hit" };

        /// <summary>
        /// The onboarding die's faces: every face a Hit. The tutorial swaps it in for a lone player's rolls
        /// (DiceRollingController) and for the forced attack, whose die "can only hit the opponent" (OverrideMovePiece);
        /// its steps wait for each attacked enemy to die with no retry after a miss.
        /// </summary>
        static readonly string[] D12OnboardingFaces = Enumerable.Repeat("Hit", 12).ToArray();

        /// <summary>The faces' outward normals of a regular dodecahedron (the vertex directions of an icosahedron).</summary>
        static IEnumerable<Vector3> D12Normals()
        {
            const float p = 1.618034f;
            foreach (var a in new[] { 1f, -1f })
                foreach (var b in new[] { p, -p })
                {
                    yield return new Vector3(0, a, b).normalized;
                    yield return new Vector3(a, b, 0).normalized;
                    yield return new Vector3(b, 0, a).normalized;
                }
        }

        /// <summary>The DiceRegistry prefab: diceMapping holds one die prefab per dice type.</summary>
        public static Object Registry()
        {
            var registry = PrefabOf("DiceRegistry", "Boardgame.PrefabRegistries.DiceRegistry");
            var mapType = Type("Boardgame.PrefabRegistries.DiceMap");
            var display = Display();
            var maps = D12Types.Select(t =>
            {
                var map = Activator.CreateInstance(mapType);
                Set(map, "diceType", t);
                Set(map, "gameObject", Die(t, D12Normals().ToArray(), t == "D12Onboarding" ? D12OnboardingFaces : D12Faces, display));
                return map;
            }).ToList();
            Set(registry, "diceMapping", maps);
            return registry;
        }

        /// <summary>
        /// A die (taken from GameObjectPool and set up by AssembleDice.DoAssemble, which adds Dice, its net move, idle animation,
        /// grabbable and the rest): the Rigidbody, the sphere collider DiceRolling shrinks, the renderer DiceOutline outlines,
        /// DiceAssets (display prefab, skin slot for dice cosmetics) and one DiceFaceNormal child per face, facing along its normal.
        /// </summary>
        static GameObject Die(string name, Vector3[] normals, string[] faces, GameObject display)
        {
            var root = PrefabRoot(name);
            Add(root, "AssembleDice");
            Add<Rigidbody>(root);
            Add<SphereCollider>(root).radius = 0.5f;
            Add<MeshRenderer>(root);
            var assets = Add(root, "DiceAssets");
            Set(assets, "diceDisplayPrefab", display);
            Part(assets, "diceSkin");
            // The outcome effects the VR die plays where it lands.
            Parts(assets, "hitParticle", "critParticle", "missParticle");
            for (int i = 0; i < normals.Length; i++)
            {
                var face = Obj("Face" + (i + 1), root);
                face.transform.localRotation = Quaternion.LookRotation(normals[i]);
                Set(Add(face, "DiceFaceNormal"), "value", faces[i]);
            }
            return Prefab(root);
        }

        /// <summary>The display shown over the die before the throw: its Panel holds the throw prompt picker and its two prompts.</summary>
        static GameObject Display()
        {
            var root = PrefabRoot("DiceDisplay");
            var picker = Child(root, "Panel", "DiceThrowPromptPicker");
            Parts(picker, "defaultText", "gamepadText");
            return Prefab(root);
        }
    }
}
