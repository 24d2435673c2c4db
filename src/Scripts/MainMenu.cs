/*
 * Runs the title screen: buttons load the game, options or credits scenes or quit, and a sign-in
 * button opens the GameJolt login dialog. At start it frees unused assets, caps the frame rate at
 * 30, shows the name of an already signed-in user, and fetches an update log into a label through
 * a coroutine.
 */
using GameJolt.API;
using GameJolt.UI;
using GameJolt.API.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public GameObject updateText;
    public Button login;
    // Use this for initialization
    void Start()
    {
        Resources.UnloadUnusedAssets();
        Graphics.activeTier = UnityEngine.Rendering.GraphicsTier.Tier1;
        //shows the user name and disables login button if user is already logged in
        if (GameJolt.API.Manager.Instance.CurrentUser != null)
        {
            login.GetComponentInChildren<Text>().text = GameJolt.API.Manager.Instance.CurrentUser.Name;
            // Disabling the button prevents a second sign-in once a user is known.
            login.interactable = false;
        }
        Application.targetFrameRate = 30;
        StartCoroutine(RetrieveText("http://updatelog.example/Sandbox_Play_files/update.txt"));
    }

    public void goPlay()
    {
        SceneManager.LoadScene("game_scene", LoadSceneMode.Single);
    }

    public void goOptions()
    {
        SceneManager.LoadScene("options_scene", LoadSceneMode.Single);
    }

    public void goCredits()
    {
        SceneManager.LoadScene("credits_scene", LoadSceneMode.Single);
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void Gamejolt()
    {
        GameJolt.UI.Manager.Instance.ShowSignIn((bool success) => {
            if (success)
            {
                Debug.Log("The user signed in!");
                login.GetComponentInChildren<Text>().text = GameJolt.API.Manager.Instance.CurrentUser.Name;
                login.interactable = false;

                //Check if the first time login, to create a block at -1 that allow a callback read at start
                DataStore.Get("{\"type\":\"local\",\"key\":\"" + GameJolt.API.Manager.Instance.CurrentUser.Name + "\",\"value\":\"-1\"}", true, (string value) => {
                    if (value == null)
                    {
                        Debug.Log("First time login");
                        DataStore.Set("{\"type\":\"local\",\"key\":\"" + GameJolt.API.Manager.Instance.CurrentUser.Name + "\",\"value\":\"-1\"}", "0", true, setSuccess => { });
                    }
                });
            }
            else
            {
                login.GetComponentInChildren<Text>().text = "Login";
                Debug.Log("The user failed to signed in or closed the window :(");
            }
        });
    }

    IEnumerator RetrieveText(string url)
    {
        WWW lookup = new WWW(url);
        yield return lookup;

        // An empty or null error means the download worked. Otherwise, a fixed message replaces
        // the log text.
        if (string.IsNullOrEmpty(lookup.error))
            updateText.GetComponent<Text>().text = lookup.text;
        else
            updateText.GetComponent<Text>().text = " Update log not found.";
    }
}
