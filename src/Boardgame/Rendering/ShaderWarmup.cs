/*
 * Pre-draws a list of materials so their shaders are prepared before gameplay needs them.
 * ShaderWarmupMaterialList is an asset that holds the mesh, the material list and related scene
 * and prefab references. ShaderWarmup draws every supported material on that mesh in a grid 30
 * units in front of the main camera, four times each, once for every combination of casting and
 * receiving shadows. The static list of warmed environment keys is shared by all instances, so
 * each environment string is warmed at most once per run. Graphics.DrawMesh only queues draws for
 * the frame, so the logged duration covers queuing, not rendering.
 */
using System.Collections.Generic;
using Prototyping;
using UnityEngine;
using UnityEngine.Rendering;

namespace Boardgame.Rendering {
    
    [CreateAssetMenu(fileName = "MaterialList", menuName = "ScriptableObjects/New Material List")]
    public class ShaderWarmupMaterialList : ScriptableObject
    {
        public Mesh warmUpMesh;
        
        // All scenes involved in this warmup data set
        public Object[] scenes;

        // Additional Resources folder prefabs needed to draw ambient scene objects
        [Header("Resources folder prefab paths, e.g. \"NPCs/Cat/NPC_cat_01\"")]
        public string[] prefabLocations;

        // All materials of scenes and prefabs after shader variant cleanup process
        public Material[] materials;

        [Header("Ignore these unless debugging")]
        public bool logWarmedShader = false;

        public string assetPathMustContain = "Bowser";
    }

    
    public class ShaderWarmup
    {
        private const string LOG_CAT = "ShaderWarmup";
        
        /// <summary>
        /// Static, so it persists across instances and holds every environment key warmed so far.
        /// </summary>
        static List<string> warmedUpSceneCombinations = new List<string>();

        ShaderWarmupMaterialList materialList;

        public ShaderWarmup(ShaderWarmupMaterialList materialList)
        {
            this.materialList = materialList;
        }

        // One frame of material collection
        void DrawAllMaterials()
        {
            var draw_anchor = Camera.main.transform;

            var materials = this.materialList.materials;

            // This is the side length of a roughly square grid; for example, 10 materials gives 3.
            var sqrt_materials_length = (int)Mathf.Sqrt(materials.Length);

            for (int i = 0, count = materials.Length; i < count; ++i)
            {
                var material = materials[i];
                // Materials whose shader is not supported on this device are skipped entirely.
                if (!material.shader.isSupported) continue;

                for(var vary = 0; vary < 4; ++vary)
                {
                    // Centres the grid on the camera. With 10 materials and a side of 3, i=4 and
                    // vary=0 gives x = 4/3 - 1 = 0 and y = 4%3 - 1 = 0, the centre. Adding vary
                    // shifts each variant one cell, so neighbouring materials share cells.
                    int xidx = (i + vary) / sqrt_materials_length - (sqrt_materials_length / 2);
                    int yidx = (i + vary) % sqrt_materials_length - (sqrt_materials_length / 2);

                    // Converts the camera-local offset, 30 units forward, into a world position.
                    var location = draw_anchor.TransformPoint(new Vector3(xidx, yidx, 30));
                    var rotation = Quaternion.LookRotation(draw_anchor.forward, draw_anchor.up);
                    var matrix = Matrix4x4.TRS(location, rotation, Vector3.one);
                    switch (vary)
                    {
                        case 0:
                            // The last two arguments are castShadows and receiveShadows; the four
                            // cases cover every combination of the two. Layer 0 and a null camera
                            // draw for all cameras.
                            Graphics.DrawMesh(this.materialList.warmUpMesh, matrix, material, 0, null, 0, null, ShadowCastingMode.On, false); continue;
                        case 1: 
                            Graphics.DrawMesh(this.materialList.warmUpMesh, matrix, material, 0, null, 0, null, ShadowCastingMode.On, true); continue;
                        case 2: 
                            Graphics.DrawMesh(this.materialList.warmUpMesh, matrix, material, 0, null, 0, null, ShadowCastingMode.Off, false); continue;
                        case 3: 
                            Graphics.DrawMesh(this.materialList.warmUpMesh, matrix, material, 0, null, 0, null, ShadowCastingMode.Off, true); continue;
                    }   
                }
            }
        }

        // Draws all materials once for each environment
        public void WarmupShaders(string environment)
        {
            // The environment is any string key; an exact match skips the warmup.
            if (!warmedUpSceneCombinations.Contains(environment))
            {
                float start = Time.realtimeSinceStartup;

                RG.Log(LOG_CAT, $"Warming up {this.materialList.materials.Length} shaders...");
                
                DrawAllMaterials();

                float duration = Time.realtimeSinceStartup - start;

                // The key is recorded only after the draws have been queued.
                warmedUpSceneCombinations.Add(environment);

                RG.Log(LOG_CAT, $"Warmed up shaders for scene combination {environment} in {duration} seconds.");
            }
            else
            {
                RG.Log(LOG_CAT, $"Scene combination {environment} already warmed up. Skipping.");
            }
        }
    }
}
