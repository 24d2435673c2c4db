/*
 * Loads the values held by the persistent SettingsTransfer object into the options controls when
 * the scene starts. Button handlers then switch between four sub-panels and step through
 * resolution and quality presets. Start fills the texture pack dropdown from folders on disk and
 * picks the starting resolution and quality indices. The step handlers change only those indices
 * and their labels. Nothing reaches the screen, the quality level or the settings file until
 * applySettings copies every control into the shared settings, reloads textures and saves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class OptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Index of a width in resolutionsArray, with the matching height at the next index;
    /// incResolution and decResolution move it by 2 and keep it between 0 and 12.
    /// </summary>
    public int resolutionQuality;
    /// <summary>
    /// Quality preset index from 0 to 5, used for graphicsArray labels and passed to
    /// QualitySettings.SetQualityLevel on apply.
    /// </summary>
    public int graphicsQuality;
    /// <summary>
    /// Fullscreen flag passed to Screen.SetResolution; it starts false and is changed only by
    /// toggleFullscreen.
    /// </summary>
    bool resolutionFullscreen;

    public Text resolutionText;
    public Text qualityText;

    public Toggle fullscreenToggle;
    public InputField fpsLimit;
    public InputField blockLimit;
    public Toggle showFPS;
    public Toggle showBlock;
    public Slider mouseSensitivity;
    public Toggle showVig;
    public Toggle showBlur;
    public Toggle showAA;
    public Toggle showAO;
    public Slider physicsQuality;
    public Slider musicVolume;
    public Slider sfxVolume;
    public Dropdown texturePacks;
    public Toggle experimentalPhysics;

    public GameObject generalMenu;
    public GameObject videoMenu;
    public GameObject soundMenu;
    public GameObject controlsMenu;

    public GameObject SettingsTransfer;

    /// <summary>
    /// Seven width and height pairs stored flat: each even index holds a width and the odd index
    /// after it holds the height.
    /// </summary>
    int[] resolutionsArray = new int[14];
    string[] graphicsArray = new string[6];

    void Start ()
    {
        // Found by tag, so a tagged SettingsTransfer must already exist in this scene or have been
        // kept across the scene load; every settings read below goes through it.
        SettingsTransfer = GameObject.FindGameObjectWithTag("SettingsTransfer");

        Application.targetFrameRate = 30;
        fpsLimit.text = "" + SettingsTransfer.GetComponent<SettingsTransfer>().settings.frames_per_second;
        blockLimit.text = "" + SettingsTransfer.GetComponent<SettingsTransfer>().settings.block_limit;
        physicsQuality.value = SettingsTransfer.GetComponent<SettingsTransfer>().settings.physics_quality;
        musicVolume.value = SettingsTransfer.GetComponent<SettingsTransfer>().settings.music_volume;
        sfxVolume.value = SettingsTransfer.GetComponent<SettingsTransfer>().settings.sfx_volume;
        showFPS.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_frames_per_second;
        showBlock.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_block_counter;
        mouseSensitivity.value = SettingsTransfer.GetComponent<SettingsTransfer>().settings.mouse_sensitivity;
        showVig.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_vignette;
        showBlur.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_motion_blur;
        showAA.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AA;
        showAO.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AO;
        experimentalPhysics.isOn = SettingsTransfer.GetComponent<SettingsTransfer>().settings.experimental_physics;


        //Populate dropdown list of texture packs
        DirectoryInfo di = new DirectoryInfo(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "TexturePacks");

        DirectoryInfo[] directories = di.GetDirectories();

        // The first listed folder maps to dropdown index 1, one past the existing option at index
        // 0; count stops increasing once a folder name equals the saved pack, and the dropdown is
        // set to that index.
        int count = 1;
        foreach (DirectoryInfo dir in directories)
        {
            // The folder name starts at dataPath.Length - 4 because the base drops 17 characters,
            // then "TexturePacks" adds 12 and the separator adds 1, which is 4 characters fewer
            // than dataPath.
            texturePacks.options.Add(new Dropdown.OptionData(dir.ToString().Substring(Application.dataPath.Length - 4, dir.ToString().Length - (Application.dataPath.Length - 4))));

            if (dir.ToString().Substring(Application.dataPath.Length - 4, dir.ToString().Length - (Application.dataPath.Length - 4)).Equals(SettingsTransfer.GetComponent<SettingsTransfer>().settings.texture_pack))
                texturePacks.value = count;
            else
                count++;
        }


        resolutionsArray[0]=1024;
        resolutionsArray[1]=628;
        resolutionsArray[2]=1152;
        resolutionsArray[3]=864;
        resolutionsArray[4]=1280;
        resolutionsArray[5]=720;
        resolutionsArray[6]=1366;
        resolutionsArray[7]=768;
        resolutionsArray[8] = 1600;
        resolutionsArray[9]=900;
        resolutionsArray[10]=1680;
        resolutionsArray[11]=1050;
        resolutionsArray[12] = 1920;
        resolutionsArray[13]=1080;

        graphicsArray[0] = "Lowest";
        graphicsArray[1] = "Low";
        graphicsArray[2] = "Medium";
        graphicsArray[3] = "High";
        graphicsArray[4] = "Very high";
        graphicsArray[5] = "Ultra";

        // Searches for the current screen width; if nothing matches, resolutionQuality keeps its
        // current value (0 by default, which shows 1024*628).
        for (int i = 0; i <= 12; i++) {
            if (Screen.width == resolutionsArray[i])
            {
                resolutionQuality = i;
                break;
            }
        }
        resolutionText.text = "" + resolutionsArray[resolutionQuality] + "*" + resolutionsArray[resolutionQuality+1];

        // Unity's level is used directly as an index into the six-entry graphicsArray, so it must
        // be between 0 and 5.
        graphicsQuality = QualitySettings.GetQualityLevel();
        qualityText.text = graphicsArray[graphicsQuality];

        if (Screen.fullScreen)
        {
            fullscreenToggle.isOn = true;
        }
        else
        {
            fullscreenToggle.isOn = false;
        }
    }

    public void onGen()
    {
        hideRightMenus();
        generalMenu.SetActive(true);
    }

    public void onVideo()
    {
        hideRightMenus();
        videoMenu.SetActive(true);
    }

    public void onSound()
    {
        hideRightMenus();
        soundMenu.SetActive(true);
    }

    public void onControls()
    {
        hideRightMenus();
        controlsMenu.SetActive(true);
    }

    /// <summary>
    /// Each tab handler calls this first, so exactly one of the four panels is active afterwards.
    /// </summary>
    void hideRightMenus()
    {
        soundMenu.SetActive(false);
        controlsMenu.SetActive(false);
        videoMenu.SetActive(false);
        generalMenu.SetActive(false);
    }

    /// <summary>
    /// From index 10 the selection moves to 12 (1920*1080), the last pair; at 12 nothing changes.
    /// </summary>
    public void incResolution()
    {
        if (resolutionQuality <= 10)
        {
            resolutionQuality += 2;
            resolutionText.text = "" + resolutionsArray[resolutionQuality] + "*" + resolutionsArray[resolutionQuality+1];
        }
    }

    /// <summary>
    /// From index 2 the selection moves to 0 (1024*628); at 0 it stays.
    /// </summary>
    public void decResolution()
    {
        if (resolutionQuality >= 2)
        {
            resolutionQuality -= 2;
            resolutionText.text = ""+resolutionsArray[resolutionQuality] + "*" + resolutionsArray[resolutionQuality+1];
        }
    }

    public void incQuality()
    {
        if (graphicsQuality < 5)
        {
            graphicsQuality += 1;
            qualityText.text = graphicsArray[graphicsQuality];
        }
    }

    public void decQuality()
    {
        if (graphicsQuality > 0)
        {
            graphicsQuality -= 1;
            qualityText.text = graphicsArray[graphicsQuality];
        }
    }

    public void goMainMenu()
    {
        SceneManager.LoadScene("menu_scene", LoadSceneMode.Single);
    }

    /// <summary>
    /// Flips the stored flag on every call instead of reading the toggle's isOn, so its value
    /// depends on how many times this handler has run.
    /// </summary>
    public void toggleFullscreen()
    {
        resolutionFullscreen = !resolutionFullscreen;
    }

    /// <summary>
    /// Replaces non-numeric text or any value below 10 with "10", so that Int32.Parse in
    /// applySettings gets valid input; "5" or "abc" becomes "10", while "60" stays.
    /// </summary>
    public void minFPS()
    {
        if (!Int32.TryParse(fpsLimit.text, out int fps) || fps < 10)
            fpsLimit.text = "10";
    }

    public void applySettings()
    {
        // Must run before the Int32.Parse of fpsLimit below, which would throw on non-numeric
        // text.
        minFPS();

        Screen.SetResolution(resolutionsArray[resolutionQuality], resolutionsArray[resolutionQuality + 1], resolutionFullscreen);
        QualitySettings.SetQualityLevel(graphicsQuality);

        SettingsTransfer.GetComponent<SettingsTransfer>().settings.frames_per_second = Int32.Parse(fpsLimit.text);
        // Invalid block-limit text is first reset to the stored limit, so the Int32.Parse on the
        // next line cannot throw; "12a" becomes the previous value.
        if (!Int32.TryParse(blockLimit.text, out _))
            blockLimit.text = "" + SettingsTransfer.GetComponent<SettingsTransfer>().settings.block_limit;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.block_limit = Int32.Parse(blockLimit.text);
        // Slider floats are cast to int, which drops the fraction: 3.7 becomes 3, and the same
        // happens to mouse sensitivity.
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.physics_quality = (int)physicsQuality.value;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.music_volume = musicVolume.value;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.sfx_volume = sfxVolume.value;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_frames_per_second = showFPS.isOn;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_block_counter = showBlock.isOn;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.mouse_sensitivity = (int)mouseSensitivity.value;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_vignette = showVig.isOn;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_motion_blur = showBlur.isOn;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AA = showAA.isOn;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AO = showAO.isOn;
        // Stores the dropdown's visible caption; ReloadTextures treats it as a subfolder of
        // TexturePacks unless it equals "Default".
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.texture_pack = texturePacks.captionText.text;
        SettingsTransfer.GetComponent<SettingsTransfer>().settings.experimental_physics = experimentalPhysics.isOn;


        // Textures reload from the new pack before the file is written, and both calls use the
        // settings filled in above.
        SettingsTransfer.GetComponent<SettingsTransfer>().ReloadTextures();
        SettingsTransfer.GetComponent<SettingsTransfer>().WriteSettings();
    }

}
