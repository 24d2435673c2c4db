// The game's assets, made once and shared by every scene, and the four scenes with their objects and wiring,
// as Unity's asset files and scene files hold them. Art is blank: there is no renderer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static partial class Host
{
    /// <summary>
    /// Assets made once by MakeAssets and reused by every scene build. Each Start replaces them.
    /// </summary>
    static Texture2D[] textures;
    static Material[] materials;
    static AudioMixer mixer;
    /// <summary>
    /// These GameObjects pass through Asset, which takes them out of the scene, so LoadScene never
    /// destroys them. CreateTerrain clones terrains from here with Instantiate.
    /// </summary>
    static GameObject[] shapes, terrains;
    static Texture[] previews;
    static GameObject ball, bomb, mapButton;
    static Texture2D selected;

    static void MakeAssets()
    {
        // A name's index is also its texture's and its material's index. GameScene takes 9 for
        // water, 12 for the marker and the first seven, brick to tree, as build materials.
        string[] names = { "brick", "rock", "wood", "metal", "glass", "sand", "tree", "grass", "dirt", "water", "sky", "cloud", "marker" };
        textures = names.Select(n => new Texture2D(1, 1) { name = n + "_texture" }).ToArray();
        materials = names.Select(n => new Material(n + "_material")).ToArray();
        mixer = new AudioMixer { name = "Mixer" };
        // Each shape is a root shape_i_prefab holding one child shape_i with mesh, renderer and
        // collider. The root becomes the asset, and AsAsset removes the child too.
        shapes = Enumerable.Range(1, 5).Select(i =>
        {
            var shape = Obj("shape_" + i, Obj("shape_" + i + "_prefab"));
            shape.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "shape_" + i };
            shape.AddComponent<MeshRenderer>();
            shape.AddComponent<BoxCollider>();
            return Asset(shape.transform.parent.gameObject);
        }).ToArray();
        previews = Enumerable.Range(1, 5).Select(i => new Texture2D(1, 1) { name = "shape_" + i + "_preview" }).ToArray();
        // Index 0 is the 200 by 200 flat terrain; index 1 is the 40 by 40 island.
        terrains = new[] { Terrain("flat_terrain", 200), Terrain("island_terrain", 40) };
        ball = Throwable("ball");
        bomb = Throwable("bomb");
        // Template for map list entries. Label reads the Name text, and the Key text starts
        // disabled, so Show prints neither separately.
        mapButton = Obj("MapButton");
        mapButton.AddComponent<Button>();
        mapButton.AddComponent<Image>();
        Obj("Name", mapButton).AddComponent<Text>();
        Obj("Key", mapButton).AddComponent<Text>().enabled = false;
        Asset(mapButton);
        selected = new Texture2D(1, 1) { name = "selected" };
    }

    // the top face of the ground is at y = -0.4
    static GameObject Terrain(string name, float size)
    {
        // The ground's centre sits 0.9 below the root and its box is 1 high, so the top face is at
        // -0.9 + 0.5. Instantiating the root at the origin keeps that height.
        var ground = Obj(name + "_ground", Obj(name));
        ground.transform.localPosition = new Vector3(0, -0.9f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(size, 1, size);
        return Asset(ground.transform.parent.gameObject);
    }

    /// <summary>
    /// Ball and bomb differ only in name: both are tagged "ball" and have a Rigidbody and a 0.5
    /// cube collider.
    /// </summary>
    static GameObject Throwable(string name)
    {
        var thrown = Obj(name);
        thrown.tag = "ball";
        thrown.AddComponent<Rigidbody>();
        thrown.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        return Asset(thrown);
    }

    /// <summary>
    /// Removes the object and its descendants from Engine's list, then returns the object so a
    /// construction expression can be wrapped in it.
    /// </summary>
    static GameObject Asset(GameObject asset)
    {
        Engine.AsAsset(asset);
        return asset;
    }

    /// <summary>
    /// The GameObject constructor already puts the object in the current scene. A null parent makes
    /// a root, and an inactive object hides its whole subtree from Active and Show.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var o = new GameObject(name);
        o.transform.parent = parent?.transform;
        o.SetActive(active);
        return o;
    }

    /// <summary>
    /// Makes a child object named name with one T component and returns the component.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component, new() => Obj(name, parent).AddComponent<T>();

    /// <summary>
    /// Object name and label are both the label, and the child Text holds it, so "click LABEL"
    /// finds the button through Label.
    /// </summary>
    static Button Btn(GameObject parent, string label, UnityAction click)
    {
        var button = Add<Button>(label, parent);
        Add<Text>("Text", button.gameObject).text = label;
        button.onClick.AddListener(click);
        return button;
    }

    /// <summary>
    /// The caption Text sits on the dropdown's own object, which is what Show prints. The options
    /// are added before value selects the first one.
    /// </summary>
    static Dropdown Choice(string name, GameObject parent, params string[] options)
    {
        var dropdown = Add<Dropdown>(name, parent);
        dropdown.captionText = dropdown.gameObject.AddComponent<Text>();
        dropdown.options.AddRange(options.Select(o => new Dropdown.OptionData(o)));
        dropdown.value = 0;
        return dropdown;
    }

    /// <summary>
    /// Each menu scene makes its own Audio object, but all of them share the one mixer, so values
    /// set on it last across scene loads.
    /// </summary>
    static Audio AudioObject()
    {
        var audio = Obj("Audio").AddComponent<Audio>();
        audio.masterMixer = mixer;
        return audio;
    }

    /// <summary>
    /// The tag lets FindGameObjectWithTag find this object. It receives the default textures and
    /// all thirteen materials.
    /// </summary>
    static void MenuScene()
    {
        var settings = Obj("SettingsTransfer");
        settings.tag = "SettingsTransfer";
        var transfer = settings.AddComponent<SettingsTransfer>();
        transfer.defaultTextures = textures;
        transfer.materials = materials;
        AudioObject();
        var menu = Obj("MainMenu").AddComponent<MainMenu>();
        menu.updateText = Obj("UpdateText");
        menu.updateText.AddComponent<Text>();
        Btn(null, "Play", menu.goPlay);
        Btn(null, "Options", menu.goOptions);
        Btn(null, "Credits", menu.goCredits);
        Btn(null, "Quit", menu.Quit);
        // Only the Login button is kept, in menu.login; all menu buttons are roots.
        menu.login = Btn(null, "Login", menu.Gamejolt);
    }

    /// <summary>
    /// Only generalMenu starts active. The video, sound and controls panels start inactive, so
    /// their controls cannot be reached by click, type or set while hidden.
    /// </summary>
    static void OptionsScene()
    {
        var audio = AudioObject();
        var menu = Obj("OptionsMenu").AddComponent<OptionsMenu>();
        var general = menu.generalMenu = Obj("generalMenu");
        menu.fpsLimit = Add<InputField>("fpsLimit", general);
        // Only fpsLimit reacts to the end of editing, by calling minFPS; blockLimit gets no
        // listener.
        menu.fpsLimit.onEndEdit.AddListener(_ => menu.minFPS());
        menu.blockLimit = Add<InputField>("blockLimit", general);
        menu.showFPS = Add<Toggle>("showFPS", general);
        menu.showBlock = Add<Toggle>("showBlock", general);
        menu.mouseSensitivity = Add<Slider>("mouseSensitivity", general);
        menu.physicsQuality = Add<Slider>("physicsQuality", general);
        menu.texturePacks = Choice("texturePacks", general, "Default");
        menu.experimentalPhysics = Add<Toggle>("experimentalPhysics", general);
        var video = menu.videoMenu = Obj("videoMenu", null, false);
        menu.resolutionText = Add<Text>("resolutionText", video);
        Btn(video, "Resolution +", menu.incResolution);
        Btn(video, "Resolution -", menu.decResolution);
        menu.qualityText = Add<Text>("qualityText", video);
        Btn(video, "Quality +", menu.incQuality);
        Btn(video, "Quality -", menu.decQuality);
        menu.fullscreenToggle = Add<Toggle>("fullscreenToggle", video);
        // Every value change of this toggle calls toggleFullscreen, whatever the new value.
        menu.fullscreenToggle.onValueChanged.AddListener(_ => menu.toggleFullscreen());
        menu.showVig = Add<Toggle>("showVig", video);
        menu.showBlur = Add<Toggle>("showBlur", video);
        menu.showAA = Add<Toggle>("showAA", video);
        menu.showAO = Add<Toggle>("showAO", video);
        var sound = menu.soundMenu = Obj("soundMenu", null, false);
        menu.musicVolume = Add<Slider>("musicVolume", sound);
        // Volume sliders pass their new value straight to this scene's Audio object.
        menu.musicVolume.onValueChanged.AddListener(audio.setMusic);
        menu.sfxVolume = Add<Slider>("sfxVolume", sound);
        menu.sfxVolume.onValueChanged.AddListener(audio.setSFX);
        menu.controlsMenu = Obj("controlsMenu", null, false);
        Add<Text>("controls", menu.controlsMenu).text = "Mouse: look. Horizontal, Vertical, Q, E: fly, faster with LeftShift, slower with LeftAlt. "
            + "Drag Mouse1: build. Drag Mouse0: remove. Z: undo. 1 to 5: shape slot. Scroll: material. R: turn. F: shapes, or slow motion. "
            + "Simulating: Mouse1 throws a ball, Mouse0 a bomb. Escape: pause.";
        // Tab and action buttons sit at the root, so they stay clickable whichever panel shows.
        Btn(null, "General", menu.onGen);
        Btn(null, "Video", menu.onVideo);
        Btn(null, "Sound", menu.onSound);
        Btn(null, "Controls", menu.onControls);
        Btn(null, "Apply", menu.applySettings);
        Btn(null, "Back", menu.goMainMenu);
    }

    static void CreditsScene()
    {
        var credits = Obj("CreditsMenu").AddComponent<CreditsMenu>();
        Add<Text>("Credits", null).text = "Sandbox Play";
        Btn(null, "Back", credits.goMainMenu);
    }

    /// <summary>
    /// The player object holds the camera and every player script. It is tagged MainCamera and
    /// starts 4 above and 8 behind the origin.
    /// </summary>
    static void GameScene()
    {
        var player = Obj("Player");
        player.tag = "MainCamera";
        player.transform.position = new Vector3(0, 4, -8);
        player.AddComponent<Camera>();
        var build = player.AddComponent<Instantiation>();
        player.AddComponent<CreateTerrain>().terrains = terrains;
        var draw = player.AddComponent<GuiDraw>();
        player.AddComponent<PostProcessingBehaviour>().profile = new PostProcessingProfile();
        var look = player.AddComponent<MouseLook>();
        player.AddComponent<Movement>();
        // The player's only AudioSource becomes the build effect sound.
        var effect = player.AddComponent<AudioSource>();

        // Marker is a root with a MarkerShape child that uses materials[12], the marker material;
        // water uses materials[9].
        var marker = Obj("Marker");
        var markerShape = Obj("MarkerShape", marker);
        markerShape.AddComponent<MeshFilter>();
        markerShape.AddComponent<MeshRenderer>().material = materials[12];
        var water = Obj("Water");
        water.AddComponent<MeshRenderer>().material = materials[9];
        water.AddComponent<waterAnimation>();
        var junk = Obj("JunkRemover");
        // A 400 by 400 box centred 40 below the origin, far under the ground top at -0.4.
        junk.transform.position = new Vector3(0, -40, 0);
        junk.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
        junk.AddComponent<junkRemover>();

        var menu = Obj("GameMenu").AddComponent<GameMenu>();
        menu.playerObject = player;
        // Both index arrays list slots 0 to 4 in order, so slot i holds shape i+1 and preview i.
        // The build materials run from brick to tree.
        build.shapesToSpawnHolder = shapes;
        build.shapesToSpawnArray = new[] { 0, 1, 2, 3, 4 };
        build.materialToSpawnArray = materials.Take(7).ToArray();
        build.Marker = marker;
        build.ObjectThrow = ball;
        build.bombThrow = bomb;
        build.effect = effect;
        build.gameMenu = menu;
        draw.selectedTex = selected;
        draw.previewHolder = previews;
        draw.previewArray = new[] { 0, 1, 2, 3, 4 };
        draw.gameMenu = menu;
        look.gameMenu = menu;

        // Gathers every Load online, Save online and Delete online button from all panels. The
        // list later goes into both disableButtons and oldversionButtons as one array.
        var online = new List<Button>();
        // Panels are children of the GameMenu object, so deactivating it hides them all.
        GameObject Panel(string name, bool shown) => Obj(name, menu.gameObject, shown);
        // Adds the shared buttons in display order. With save, Save, Save online, Delete online
        // and Simulate go between Load online and Main menu.
        void General(GameObject panel, bool save)
        {
            Btn(panel, "New map", menu.MapMenu);
            Btn(panel, "Load", menu.LoadMenu);
            online.Add(Btn(panel, "Load online", menu.LoadGJMenu));
            if (save)
            {
                Btn(panel, "Save", menu.SaveMenu);
                online.Add(Btn(panel, "Save online", menu.SaveGJMenu));
                online.Add(Btn(panel, "Delete online", menu.DeleteGJMenu));
                Btn(panel, "Simulate", menu.SimulateMap);
            }
            Btn(panel, "Main menu", menu.MainMenu);
        }
        // At start, FirstTimeGeneralMenu and NewMapMenu show and every other panel is hidden.
        // Labels repeat across panels, but click only sees active ones.
        General(menu.FirstTimeGeneralMenu = Panel("FirstTimeGeneralMenu", true), false);
        // NoPhysicsPaused gets Resume and then the save variant. PhysicsPaused gets Resume, Replay
        // and Edit, then the variant without save.
        menu.NoPhysicsPausedGeneralMenu = Panel("NoPhysicsPausedGeneralMenu", false);
        Btn(menu.NoPhysicsPausedGeneralMenu, "Resume", menu.Resume);
        General(menu.NoPhysicsPausedGeneralMenu, true);
        menu.PhysicsPausedGeneralMenu = Panel("PhysicsPausedGeneralMenu", false);
        Btn(menu.PhysicsPausedGeneralMenu, "Resume", menu.Resume);
        Btn(menu.PhysicsPausedGeneralMenu, "Replay", menu.ReplayMap);
        Btn(menu.PhysicsPausedGeneralMenu, "Edit", menu.EditMap);
        General(menu.PhysicsPausedGeneralMenu, false);

        menu.NewMapMenu = Panel("NewMapMenu", true);
        Btn(menu.NewMapMenu, "Terrain 0", () => menu.NewMap(0));
        Btn(menu.NewMapMenu, "Terrain 1", () => menu.NewMap(1));

        // Builds a hidden panel with a content holder, a name InputField and an action button. The
        // holder and field come back through out parameters, so each call fills two menu fields
        // besides the panel.
        GameObject MapList(string panelName, string holderName, string nameField, string action, UnityAction click, out GameObject holder, out GameObject name)
        {
            var panel = Panel(panelName, false);
            holder = Obj(holderName, panel);
            name = Obj(nameField, panel);
            name.AddComponent<InputField>();
            Btn(panel, action, click);
            return panel;
        }
        menu.LoadMapMenu = MapList("LoadMapMenu", "LoadMapContentHolder", "loadMapName", "Load map", menu.LoadMap, out menu.LoadMapContentHolder, out menu.loadMapName);
        menu.LoadGJMapMenu = MapList("LoadGJMapMenu", "LoadGJMapContentHolder", "loadGJMapName", "Load online map", menu.LoadGJMap, out menu.LoadGJMapContentHolder, out menu.loadGJMapName);
        menu.SaveMapMenu = MapList("SaveMapMenu", "SaveMapContentHolder", "saveMapName", "Save map", menu.SaveMap, out menu.SaveMapContentHolder, out menu.saveMapName);
        // Save panels also get a preview dropdown, which starts at Keep preview.
        menu.savePreview = Choice("savePreview", menu.SaveMapMenu, "Keep preview", "New preview", "No preview");
        menu.SaveGJMapMenu = MapList("SaveGJMapMenu", "SaveGJMapContentHolder", "saveGJMapName", "Save online map", menu.SaveGJMap, out menu.SaveGJMapContentHolder, out menu.saveGJMapName);
        menu.saveGJPreview = Choice("saveGJPreview", menu.SaveGJMapMenu, "Keep preview", "New preview", "No preview");
        menu.DeleteGJMapMenu = MapList("DeleteGJMapMenu", "DeleteGJMapContentHolder", "DeleteGJMapName", "Delete online map", menu.DeleteGJMap, out menu.DeleteGJMapContentHolder, out menu.DeleteGJMapName);

        menu.shapeMaterialMenu = Panel("shapeMaterialMenu", false);
        for (int i = 1; i <= 5; i++)
        {
            // A fresh copy is made on each pass. A lambda capturing the for loop's shared variable
            // would make every button pass 6.
            int shape = i;
            Btn(menu.shapeMaterialMenu, "Shape " + shape, () => menu.shapeSelect(shape));
        }
        // Starts disabled, so Show skips it.
        menu.pauseErrorMessage = Add<Text>("pauseErrorMessage", menu.gameObject);
        menu.pauseErrorMessage.enabled = false;
        menu.disableButtons = menu.oldversionButtons = online.ToArray();
        menu.buttonToInstantiate = mapButton;
    }
}
