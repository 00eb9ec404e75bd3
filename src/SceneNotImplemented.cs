/*
 * Placeholder that, on Awake, writes the path of the last loaded scene into its text field and
 * then throws an exception naming that scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneNotImplemented : MonoBehaviour
{
    public TextMeshProUGUI textField;

    private void Awake()
    {
        var scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        textField.text = "Scene\n" + scene.path + "\nnot implemented yet";
        throw new System.Exception("Scene " + scene.path + " not implemented yet");
    }
}
