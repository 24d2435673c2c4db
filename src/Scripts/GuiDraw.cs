/*
 * Draws the in-game overlay: a block counter, a frame-rate readout, and icon rows for shapes and
 * materials with a highlight on the current choice. Start copies display and post-processing
 * switches from the SettingsTransfer object and caches each material's main texture. Update polls
 * the Instantiation component for counts and selections, and OnGUI draws from those cached values.
 * Nothing is drawn while the menu reports paused, and the icon rows are hidden in physx mode.
 */
using UnityEngine;

public class GuiDraw : MonoBehaviour
{
    private int getCounter;
    private int getMaxCounter;

    public Texture selectedTex;

    int previewSelected;

    public Texture[] previewHolder;
    public int[] previewArray;

    int materialSelected;
    Texture[] materialPreview;

    /// <summary>
    /// Countdown in real seconds until the next frame-rate sample. It starts at zero, so the first
    /// unpaused frame takes a sample at once.
    /// </summary>
    float updateFPS;
    double fpsCounter;
    bool showFPS;
    bool showBlock;
    bool showVig;
    bool showBlur;
    bool showAA;
    bool showAO;

    public GameObject SettingsTransfer;
    public GameMenu gameMenu;

    private void Start()
    {
        SettingsTransfer = GameObject.FindGameObjectWithTag("SettingsTransfer");

        Application.targetFrameRate = SettingsTransfer.GetComponent<SettingsTransfer>().settings.frames_per_second;
        showFPS = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_frames_per_second;
        showBlock = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_block_counter;
        showVig = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_vignette;
        showBlur = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_motion_blur;
        showAA = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AA;
        showAO = SettingsTransfer.GetComponent<SettingsTransfer>().settings.show_AO;

        GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile.ambientOcclusion.enabled = showAO;
        GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile.vignette.enabled = showVig;
        GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile.motionBlur.enabled = showBlur;
        GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile.antialiasing.enabled = showAA;

        // The array is sized from the material list at start, so materials added later get no
        // preview.
        materialPreview = new Texture[GetComponent<Instantiation>().materialToSpawnArray.Length];

        for (int i=0; i < materialPreview.Length; i++)
        {
            materialPreview[i] = GetComponent<Instantiation>().materialToSpawnArray[i].GetTexture("_MainTex");
        }
    }

    void Update ()
    {
        if (gameMenu.GetComponent<GameMenu>().isPaused == 0)
        {
            getCounter = GetComponent<Instantiation>().get_count;
            getMaxCounter = GetComponent<Instantiation>().maxCounter;

            // Dividing by timeScale turns scaled frame time back into real time, which keeps the
            // one-second sampling period under slow motion.
            updateFPS -= Time.deltaTime / Time.timeScale;

            if (updateFPS < 0f)
            {
                updateFPS = 1f;
                // The rate is timeScale divided by deltaTime, truncated. For example, a timeScale
                // of 1 and a deltaTime of 0.02 give 50.
                fpsCounter = (int)(Time.timeScale / Time.deltaTime);
            }

        }

        materialSelected = GetComponent<Instantiation>().materialToSpawnSelected;
        previewSelected = GetComponent<Instantiation>().shapeToSpawnSelected;
    }

    private void OnGUI()
    {
        if (gameMenu.GetComponent<GameMenu>().isPaused != 1)
        {
            if (showBlock)
                GUI.Label(new Rect(10, 5, 250, 20), "Number of blocks: " + getCounter + " / " + getMaxCounter);
            if (showFPS)
                GUI.Label(new Rect(10, 20, 250, 30), "Frames per second: " + fpsCounter);
            if (!GetComponent<Instantiation>().isPhysx)
            {
                for (int i = 0; i < previewArray.Length; i++)
                {
                    // Icons are 48 px squares placed 58 px apart and centred on mid-screen height.
                    // With 5 entries on a 600 px screen, entry 0 sits at 300 + 5 + 58 × (−2.5) =
                    // 160. previewArray maps each slot to an index in previewHolder.
                    GUI.DrawTexture(new Rect(27, Screen.height / 2 + 5 + 58 * (-Mathf.Floor(previewArray.Length) / 2 + i), 48, 48), previewHolder[previewArray[i]], ScaleMode.ScaleToFit, true, 0f);
                }
                // The highlight uses the same offset formula at the selected index and is drawn
                // after the icons so it appears on top.
                GUI.DrawTexture(new Rect(27, Screen.height / 2 + 5 + 58 * (-Mathf.Floor(previewArray.Length) / 2 + previewSelected), 48, 48), selectedTex, ScaleMode.ScaleToFit, true, 0f);
                for (int i = 0; i < materialPreview.Length; i++)
                {
                    // Material icons use the same spacing horizontally, centred on mid-screen
                    // width and placed 75 px above the bottom edge.
                    GUI.DrawTexture(new Rect(Screen.width / 2 + 5 + 58 * (-Mathf.Floor(materialPreview.Length) / 2 + i), Screen.height - 75, 48, 48), materialPreview[i], ScaleMode.ScaleToFit, true, 0f);
                } 
                GUI.DrawTexture(new Rect(Screen.width / 2 + 5 + 58 * (-Mathf.Floor(materialPreview.Length) / 2 + materialSelected), Screen.height - 75, 48, 48), selectedTex, ScaleMode.ScaleToFit, true, 0f);
            }
        }
    }
}
