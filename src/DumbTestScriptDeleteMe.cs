/*
 * Instantiates the spawn prefab the first time 0 is pressed and ignores every later press.
 */
using UnityEngine;

public class DumbTestScriptDeleteMe : MonoBehaviour
{
    public GameObject spawnPrefab;
    public bool camSpawned = false;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Setting camSpawned in the inspector beforehand also stops the spawn.
        if (camSpawned) return;

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            Instantiate(spawnPrefab);
            camSpawned = true;
        }
    }
}
