/*
 * Compares two ways of showing a grid of particle effects at integer positions (i, 0, j). Space
 * emits through a ParticleEmitter that was warmed up with the prefab. B activates prebuilt copies,
 * plays them, and deactivates them three seconds later. Start creates one loose instance, the
 * emitter, and the inactive copies.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using DataKeys;
using UnityEngine;
using Random = UnityEngine.Random;

public class EmitTest : MonoBehaviour
{
    public GameObject particlePrefab;
    GameObject particleGO;
    ParticleSystem particle;
    ParticleEmitter emitter;
    /// <summary>
    /// Side length of the grid; both paths produce aoe * aoe effects, which is 25 by default.
    /// </summary>
    int aoe = 5;
    
    List<GameObject> parts = new List<GameObject>();
    
    void Start()
    {
        particleGO = Instantiate(particlePrefab, Vector3.zero, Quaternion.identity);
        particle = particleGO.GetComponent<ParticleSystem>();

        emitter = new ParticleEmitter();
        emitter.Warmup(particlePrefab);
 
        for (int i = 0; i < aoe; i++)
        {
            for (int j = 0; j < aoe; j++)
            {
                var go = Instantiate(particlePrefab, new Vector3(i, 0, j), Quaternion.identity);
                go.gameObject.SetActive(false);
                // Names carry grid coordinates: the copy at (2, 0, 3) is named "<prefab> 2 : 3".
                go.name = $"{particlePrefab.name} {i} : {j}";
                parts.Add(go);
            }
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Emit();
        }
        
        if (Input.GetKeyDown(KeyCode.B))
        {
            StartCoroutine(BadEmit());
        }
    }

    private void Emit()
    {
        for (int i = 0; i < aoe; i++)
        {
            for (int j = 0; j < aoe; j++)
            {
                var pos = new Vector3(i, 0, j);
                emitter.Emit(particlePrefab, pos);
            }
        }
    }

    private IEnumerator BadEmit()
    {
        for (int i = 0; i < parts.Count; i++)
        {
            parts[i].gameObject.SetActive(true);
            parts[i].GetComponent<ParticleSystem>().Play();
        }

        // WaitForSeconds counts scaled time, so the copies stay visible for three game seconds.
        yield return new WaitForSeconds(3);
        
        for (int i = 0; i < parts.Count; i++)
        {
            parts[i].gameObject.SetActive(false);
        }
    }
}
