using UnityEngine;

/// <summary>
/// Asset holding the prefabs for ARAbstractionManager. Only backendStandalone and enemyProps are
/// read there.
/// </summary>
[CreateAssetMenu(fileName = "ARAbstractionManagerData", menuName = "RG/AR Abstraction/Create manager data")]
public class ARAbstractionManagerData : ScriptableObject{
    public ARBackendARFoundation backendARFoundation;
    public ARBackendStandalone backendStandalone;
    public ARContentCamera contentCamera;
    public GameObject[] wallObjects;
    public EnemyProps enemyProps;
    
    public GameObject[] tabletopProps;
}
