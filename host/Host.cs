// The host does Unity's part and no more: it makes the game's assets, registers the four scenes with their
// objects and wiring, loads menu_scene, runs frames and reads the player's commands from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GameJolt.API;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Host
{
    /// <summary>
    /// Runs until the game sets Engine.quit or standard input ends. A FormatException from a number
    /// parsed outside Run, as in axis or frames, is reported, and reading goes on.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "game");
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
            try { Command(line, Console.Out); }
            catch (FormatException) { Console.WriteLine("Not a number in: " + line); }
    }

    public static void Start(string gameFolder)
    {
        // Reset empties the objects and registered scenes, so it comes before anything is made or
        // registered. Clearing DataStore and the user makes a second Start begin like a new
        // process.
        Engine.Reset();
        DataStore.Clear();
        Manager.Instance.CurrentUser = null;
        Application.dataPath = Path.Combine(Path.GetFullPath(gameFolder), "Sandbox_Play_Data");
        Directory.CreateDirectory(Path.Combine(gameFolder, "Maps"));
        Directory.CreateDirectory(Path.Combine(gameFolder, "TexturePacks"));
        // Seeds four global settings under JSON text keys. The stub store answers the callback at
        // once.
        foreach (var (key, value) in new[] { ("AllowMapReading", "true"), ("AllowMapWritting", "true"), ("MaxMapWritting", "3"), ("MinVersionRequired", "0.7.0") })
            DataStore.Set("{\"type\":\"global\",\"key\":\"" + key + "\",\"value\":\"-1\"}", value, true, _ => { });
        MakeAssets();
        Engine.Register("menu_scene", MenuScene);
        Engine.Register("options_scene", OptionsScene);
        Engine.Register("credits_scene", CreditsScene);
        Engine.Register("game_scene", GameScene);
        SceneManager.LoadScene("menu_scene");
        // Runs Start on the menu's behaviours before the first command.
        Engine.Frame();
    }

    public static void Command(string line, TextWriter output)
    {
        // Example: "type fpsLimit 60" gives rest "fpsLimit 60", name "fpsLimit" and value "60". A
        // bare "show" leaves all three empty.
        var words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string name = rest.Split(' ')[0], value = rest.Length > name.Length ? rest.Substring(name.Length + 1) : "";
        switch (words[0])
        {
            case "click":
                // Searches only buttons on active objects, by label. Among equal labels the first
                // interactable one wins, and if all are disabled nothing is clicked.
                var button = Engine.Active<Button>().Where(b => Label(b) == rest).FirstOrDefault(b => b.interactable);
                if (button == null) { output.WriteLine("Can't click " + rest); return; }
                // A throwing listener is only logged. The frame then runs Start in any scene the
                // click loaded.
                Run(button.onClick.Invoke);
                Engine.Frame();
                break;
            case "type":
                var field = Engine.Active<InputField>().FirstOrDefault(f => f.gameObject.name == name);
                if (field == null) { output.WriteLine("No input field " + name); return; }
                field.text = value;
                Run(() => field.onEndEdit.Invoke(value));
                break;
            case "set":
                var control = Engine.Active<Behaviour>().FirstOrDefault(c => c.gameObject.name == name && (c is Toggle || c is Slider || c is Dropdown));
                // Parsing happens inside Run, so a bad value is logged rather than reported by
                // Main's FormatException message.
                if (control is Toggle toggle) Run(() => toggle.isOn = bool.Parse(value));
                else if (control is Slider slider) Run(() => slider.value = float.Parse(value, CultureInfo.InvariantCulture));
                else if (control is Dropdown dropdown) Run(() => dropdown.value = int.Parse(value));
                else output.WriteLine("No control " + name);
                break;
            case "key":
            case "down":
            case "up":
                // "key" spends one frame pressed and one released, so press and release each get
                // their own frame. "down" and "up" do one half each, so a key can be held across
                // commands.
                if (!Enum.TryParse(rest, out KeyCode key)) { output.WriteLine("Unknown key " + rest); return; }
                Input.SetKey(key, words[0] != "up");
                Engine.Frame();
                if (words[0] != "key") return;
                Input.SetKey(key, false);
                Engine.Frame();
                break;
            case "axis":
                // The name is everything before the last space: "axis Mouse X 1.5" sets "Mouse X"
                // to 1.5. With no space, cut is -1, the name is empty and all of rest is parsed as
                // the value.
                int cut = rest.LastIndexOf(' ');
                Input.SetAxis(rest.Substring(0, Math.Max(cut, 0)), float.Parse(rest.Substring(cut + 1), CultureInfo.InvariantCulture));
                break;
            case "frames":
                for (int i = int.Parse(rest); i > 0 && !Engine.quit; i--) Engine.Frame();
                break;
            case "show":
                Show(output);
                break;
            default:
                output.WriteLine("Commands: click LABEL, type NAME TEXT, set NAME VALUE, key KEY, down KEY, up KEY, axis NAME VALUE, frames N, show");
                break;
        }
    }

    static void Run(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.Log(e); }
    }

    /// <summary>
    /// Takes the first Text on the button or, depth first, on its descendants, and otherwise the
    /// object name.
    /// </summary>
    static string Label(Button button) => button.GetComponentInChildren<Text>()?.text ?? button.gameObject.name;

    /// <summary>
    /// Prints active objects in creation order, each under its first matching kind. A Text prints
    /// only if it is enabled and is not the label of its direct parent button, so labels appear
    /// once.
    /// </summary>
    static void Show(TextWriter output)
    {
        output.WriteLine(Engine.sceneName);
        foreach (var o in Engine.Objects.Where(o => o.activeInHierarchy))
        {
            var parentButton = o.transform.parent?.gameObject.GetComponent<Button>();
            string name = o.name;
            if (o.GetComponent<Button>() is Button b) output.WriteLine("[" + Label(b) + "]" + (b.interactable ? "" : " (disabled)"));
            else if (o.GetComponent<InputField>() is InputField f) output.WriteLine(name + ": " + f.text);
            else if (o.GetComponent<Toggle>() is Toggle t) output.WriteLine(name + ": " + (t.isOn ? "true" : "false"));
            else if (o.GetComponent<Slider>() is Slider s) output.WriteLine(name + ": " + s.value.ToString(CultureInfo.InvariantCulture));
            else if (o.GetComponent<Dropdown>() is Dropdown d) output.WriteLine(name + ": " + d.captionText.text);
            else if (o.GetComponent<Text>() is Text text && text.enabled && (parentButton == null || parentButton.GetComponentInChildren<Text>() != text))
                output.WriteLine(name + ": " + text.text);
        }
        // Prints what OnGUI added during the last frame.
        foreach (var drawn in Engine.gui) output.WriteLine(drawn);
    }
}
