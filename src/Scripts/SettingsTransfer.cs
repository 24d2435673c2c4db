/*
 * Keeps one settings object alive across scene loads and loads or creates a JSON-format
 * Options.ini at a path derived from the data path. It also puts the chosen texture pack's images
 * onto a fixed set of 13 materials. Start removes duplicate instances, fills SettingsClass from
 * the file or from defaults, enforces a minimum window size and applies textures. OptionsMenu
 * later edits settings and calls ReloadTextures and WriteSettings.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// Serializable so that JsonUtility maps each public field to a JSON key with the same name.
/// </summary>
[System.Serializable]
public class SettingsClass
{
    public int frames_per_second;
    public int block_limit;
    public int physics_quality;
    public float music_volume;
    public float sfx_volume;
    public bool show_frames_per_second;
    public bool show_block_counter;
    public int mouse_sensitivity;
    public bool show_vignette;
    public bool show_motion_blur;
    public bool show_AA;
    public bool show_AO;
    public string texture_pack;
    public bool experimental_physics;
}

public class SettingsTransfer : MonoBehaviour
{
    public SettingsClass settings;

    /// <summary>
    /// Used as-is for the "Default" pack; materials needs at least 13 entries, since ReloadTextures
    /// indexes slots 0 to 12.
    /// </summary>
    public Texture2D[] defaultTextures;
    public Material[] materials;
    public Texture2D[] textures;

    void Start()
    {
        // A second copy that arrives with a reloaded scene destroys itself, leaving the first
        // instance and its settings in place.
        if (FindObjectsOfType(GetType()).Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(transform.gameObject);
            settings = new SettingsClass();

            // With no file present, the defaults are written at once, so later runs take the read
            // branch.
            if (!File.Exists(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "Options.ini"))
            {
                settings.frames_per_second = 30;
                settings.block_limit = 9999;
                settings.physics_quality = 3;
                settings.music_volume = -25f;
                settings.sfx_volume = 5f;
                settings.show_frames_per_second = false;
                settings.show_block_counter = false;
                settings.mouse_sensitivity = 10;
                settings.show_vignette = true;
                settings.show_motion_blur = false;
                settings.show_AA = false;
                settings.show_AO = true;
                settings.texture_pack = "Default";
                settings.experimental_physics = false;

                WriteSettings();
            }
            else
            {
                string jsonStringRead = File.ReadAllText(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "Options.ini");

                settings = JsonUtility.FromJson<SettingsClass>(jsonStringRead);
            }

            int currentWidth = Screen.width;
            int currentHeight = Screen.height;

            // If either dimension is below 1024 by 628, the window is reset to that size and made
            // windowed.
            if ((currentWidth < 1024) || (currentHeight < 628))
            {
                Screen.SetResolution(1024, 628, false);
            }

            ReloadTextures();
        }
    }

    public void WriteSettings()
    {
        string jsonString = JsonUtility.ToJson(settings);

        //Human readable format
        string[] jsonStringFormatted = jsonString.Split(',');
        // Every piece except the last gets its comma back, so the file holds the same JSON with a
        // line break after each comma.
        for (int i = 0; i < jsonStringFormatted.Length - 1; i++)
        {
            jsonStringFormatted[i] = jsonStringFormatted[i] + ",";
        }

        File.WriteAllLines(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "Options.ini", jsonStringFormatted);
    }

    public void ReloadTextures()
    {
        //Reload textures
        if (settings.texture_pack.Equals("Default"))
        {
            textures = defaultTextures;
        }
        else
        {
            int count = 0;
            // Custom packs fill up to 13 slots in ordinal filename order; extra PNGs are ignored,
            // and a pack with fewer files leaves the remaining slots null.
            textures = new Texture2D[13];
            DirectoryInfo di = new DirectoryInfo(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "TexturePacks/" + settings.texture_pack);

            FileInfo[] files = di.GetFiles("*.png");
            System.Array.Sort(files, (a, b) => string.CompareOrdinal(a.Name, b.Name));

            foreach (FileInfo file in files)
            {
                if (count == textures.Length)
                    break;
                // LoadImage resizes the 0x0 placeholder to the size of the PNG.
                textures[count] = new Texture2D(0, 0);
                textures[count].LoadImage(File.ReadAllBytes(Application.dataPath.Substring(0, Application.dataPath.Length-17) + "TexturePacks/" + settings.texture_pack + "/" + Path.GetFileName(file.ToString())));
                count++;
            }
        }

        //Apply new textures to materials
        for (int i = 0; i < 13; i++)
        {
            materials[i].SetTexture("_MainTex", textures[i]);
        }

        Debug.Log("New texture pack load successful");
    }
}
