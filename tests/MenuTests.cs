/*
 * Drives the main menu, options, credits and sign-in through Play, checking what reaches disk, the
 * screen, the audio mixer and the GameJolt data store. The update-log test answers the game's web
 * request itself by posing as an HTTP proxy on a loopback port. It resets the proxy afterward,
 * since HttpClient.DefaultProxy holds for the whole process. Settings tests seed Options.ini and
 * texture-pack folders through Play's before callback, then read Options.ini back after Apply.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class MenuTests
{
    [Fact]
    public async Task MainMenu_ShowsTheUpdateLog_FromItsAddress()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        string request = null;
        // Serves one connection: records the request line and answers with a 9-byte body, the
        // length of "Version 7".
        var serving = Task.Run(() =>
        {
            using var client = server.AcceptTcpClient();
            var stream = client.GetStream();
            request = new StreamReader(stream).ReadLine();
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 9\r\nConnection: close\r\n\r\nVersion 7"));
        });
        // Through a proxy, HttpClient puts the full URL in the request line, which is what the
        // check below reads.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        try
        {
            using var play = new Play();
            await serving.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.Equal("GET http://updatelog.example/Sandbox_Play_files/update.txt HTTP/1.1", request);
            Assert.Contains("UpdateText: Version 7", play.Show());
        }
        finally { HttpClient.DefaultProxy = new WebProxy(); server.Stop(); }
    }

    [Fact]
    public void MainMenu_OpensItsScenes_AndQuits()
    {
        using var play = new Play();
        // With no reachable server the update text falls back to a not-found message.
        Assert.Contains("UpdateText:  Update log not found.", play.Show());
        // The scene name leads the shown text.
        Assert.StartsWith("game_scene", play.Run("click Play", "show"));
        Assert.StartsWith("options_scene", play.Run("click Main menu", "click Options", "show"));
        Assert.StartsWith("credits_scene", play.Run("click Back", "click Credits", "show"));
        play.Run("click Back", "click Quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void Settings_AreWrittenOnFirstStart_ReadBack_AndLoadTheirTexturePack()
    {
        using (var first = new Play())
        {
            var ini = File.ReadAllLines(Path.Combine(first.folder, "Options.ini"));
            // A first start without Options.ini writes the defaults, one JSON field per line,
            // ending with experimental_physics.
            Assert.Equal(new[] { "{\"frames_per_second\":30,", "\"block_limit\":9999,", "\"physics_quality\":3,", "\"music_volume\":-25," }, ini.Take(4));
            Assert.Equal("\"experimental_physics\":false}", ini.Last());
        }
        using var play = new Play(before: folder =>
        {
            var pack = Directory.CreateDirectory(Path.Combine(folder, "TexturePacks", "Stone")).FullName;
            // Fourteen PNGs, 00 to 13, each one pixel high and i + 1 wide, so a texture's width
            // tells which file it came from.
            for (int i = 0; i < 14; i++)
                using (var png = File.Create(Path.Combine(pack, $"{i:00}.png")))
                    new ImageWriter().WritePng(new byte[(i + 1) * 4], i + 1, 1, ColorComponents.RedGreenBlueAlpha, png);
            File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":45,\"block_limit\":12,\"texture_pack\":\"Stone\"}");
        });
        var materials = Play.Get<SettingsTransfer>("SettingsTransfer").materials;
        // Thirteen materials get widths 1 to 13: files 00 to 12 in name order, with 13.png used by
        // none of them.
        Assert.Equal(Enumerable.Range(1, 13), materials.Select(m => m.GetTexture("_MainTex").width));
        var shown = play.Run("click Options", "show");
        // An Options.ini giving only three fields still loads them.
        Assert.Contains("fpsLimit: 45\nblockLimit: 12\n", shown);
        Assert.Contains("texturePacks: Stone", shown);
    }

    [Fact]
    public void Options_ListPacks_SwitchTabs_AndStepToTheEnds()
    {
        using var play = new Play(before: folder => Directory.CreateDirectory(Path.Combine(folder, "TexturePacks", "Wood")));
        play.Run("click Options");
        // Default comes first, then each folder under TexturePacks.
        Assert.Equal(new[] { "Default", "Wood" }, Play.Get<UnityEngine.UI.Dropdown>("texturePacks").options.Select(o => o.text));
        var video = play.Run("click Video", "show");
        Assert.DoesNotContain("fpsLimit", video);
        Assert.Contains("resolutionText: 1280*720\n", video);
        // Six steps up stop at 1920*1080 and nine down at 1024*628: stepping past either end stays
        // there.
        Assert.Contains("resolutionText: 1920*1080\n", play.Run(Enumerable.Repeat("click Resolution +", 6).Append("show").ToArray()));
        Assert.Contains("resolutionText: 1024*628\n", play.Run(Enumerable.Repeat("click Resolution -", 9).Append("show").ToArray()));
        // Quality steps the same way, three up to Ultra, seven down to Lowest.
        Assert.Contains("qualityText: Ultra\n", play.Run("click Quality +", "click Quality +", "click Quality +", "show"));
        Assert.Contains("qualityText: Lowest\n", play.Run(Enumerable.Repeat("click Quality -", 7).Append("show").ToArray()));
        Assert.Contains("musicVolume: -25\nsfxVolume: 5\n", play.Run("click Sound", "show"));
        Assert.Contains("controls: Mouse: look.", play.Run("click Controls", "show"));
        Assert.Contains("blockLimit: 9999", play.Run("click General", "show"));
    }

    [Fact]
    public void Options_Apply_WritesTheControls_AndSetsTheScreen()
    {
        using var play = new Play(before: folder => Directory.CreateDirectory(Path.Combine(folder, "TexturePacks", "Wood")));
        // A frame limit of 5 is shown as 10.
        Assert.Contains("fpsLimit: 10\n", play.Run("click Options", "type fpsLimit 5", "show"));
        // Four Resolution steps up from 1280*720 reach 1920*1080, and one Quality step down
        // reaches level 2, Medium.
        play.Run("type blockLimit 40", "set showFPS true", "set texturePacks 1",
            "click Video", "click Resolution +", "click Resolution +", "click Resolution +", "click Resolution +", "click Quality -", "set fullscreenToggle true", "set showAO false", "click Apply");
        var ini = File.ReadAllText(Path.Combine(play.folder, "Options.ini"));
        foreach (var line in new[] { "\"frames_per_second\":10,", "\"block_limit\":40,", "\"show_frames_per_second\":true,", "\"show_AO\":false,", "\"texture_pack\":\"Wood\"," })
            Assert.Contains(line, ini);
        Assert.Equal((1920, 1080, true, 2), (Screen.width, Screen.height, Screen.fullScreen, QualitySettings.GetQualityLevel()));
        // The Wood folder holds no images, so the first material has no main texture.
        Assert.Null(Play.Get<SettingsTransfer>("SettingsTransfer").materials[0].GetTexture("_MainTex"));
        Assert.StartsWith("menu_scene", play.Run("click Back", "show"));
        var video = play.Run("click Options", "click Video", "show");
        Assert.Contains("resolutionText: 1920*1080\n", video);
        Assert.Contains("qualityText: Medium\n", video);
        // An empty frame limit and a non-number block limit keep 10 and 40, while the FPS toggle
        // is still written.
        Assert.Contains("fpsLimit: 10\nblockLimit: 40\n", play.Run("click General", "type fpsLimit", "type blockLimit many", "set showFPS false", "click Apply", "show"));
        ini = File.ReadAllText(Path.Combine(play.folder, "Options.ini"));
        Assert.Equal((true, true), (ini.Contains("\"block_limit\":40,"), ini.Contains("\"show_frames_per_second\":false,")));
    }

    [Fact]
    public void Audio_VolumesReachTheMixer_FromSettingsAndSliders()
    {
        using var play = new Play();
        // Settings reach the mixer at start: music -25, sfx 5.
        var mixer = Play.Get<Audio>("Audio").masterMixer;
        mixer.GetFloat("musicVol", out var music);
        mixer.GetFloat("sfxVol", out var sfx);
        Assert.Equal((-25f, 5f), (music, sfx));
        // Slider moves reach the mixer at once, without Apply.
        play.Run("click Options", "click Sound", "set musicVolume -40", "set sfxVolume -3.5");
        mixer.GetFloat("musicVol", out music);
        mixer.GetFloat("sfxVol", out sfx);
        Assert.Equal((-40f, -3.5f), (music, sfx));
    }

    [Fact]
    public void Credits_BackToTheMenu_KeepsTheFirstSettingsTransfer()
    {
        using var play = new Play();
        var kept = Play.Get<SettingsTransfer>("SettingsTransfer");
        // Credits and back leave one SettingsTransfer, the same instance, still holding the frame
        // limit 30.
        Assert.StartsWith("menu_scene", play.Run("click Credits", "click Back", "frames 1", "show"));
        Assert.Same(kept, Play.Get<SettingsTransfer>("SettingsTransfer"));
        Assert.Equal(1, Play.Count("SettingsTransfer"));
        Assert.Contains("fpsLimit: 30", play.Run("click Options", "show"));
    }

    [Fact]
    public void Login_SignsInTheUser_OrStaysLogin()
    {
        using (var signedOut = new Play())
            Assert.Contains("[Login]\n", signedOut.Run("click Login", "show"));
        using var play = new Play("alice");
        // The user's name replaces Login on a disabled button, and that user's counter of online
        // maps starts at 0.
        Assert.Contains("[alice] (disabled)", play.Run("click Login", "show"));
        string key = "{\"type\":\"local\",\"key\":\"alice\",\"value\":\"-1\"}", counter = null;
        GameJolt.API.DataStore.Get(key, true, v => counter = v);
        Assert.Equal("0", counter);
        using var again = new Play("alice");
        // A counter already at 2 survives the second sign-in instead of being reset.
        GameJolt.API.DataStore.Set(key, "2", true, _ => { });
        again.Run("click Login");
        GameJolt.API.DataStore.Get(key, true, v => counter = v);
        Assert.Equal("2", counter);
        Assert.Contains("[alice] (disabled)", play.Run("click Credits", "click Back", "show"));
    }
}
