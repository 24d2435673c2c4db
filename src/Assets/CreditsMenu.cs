/*
 * Caps the frame rate at 30 and loads menu_scene in place of every open scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreditsMenu : MonoBehaviour {

    public void Start(){
        Application.targetFrameRate = 30;
    }

    public void goMainMenu(){
        SceneManager.LoadScene("menu_scene", LoadSceneMode.Single);
    }
}
