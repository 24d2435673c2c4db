/*
 * Checks online saving, loading and deleting of maps against the in-process GameJolt data store,
 * which the tests also read and write directly. Keys are small JSON objects of type, key and
 * value. Maps are stored under type map, their file lines each ended by n, and previews under
 * picture as base64 JPEG. Each user's count of online maps is under local with value -1, and
 * game-wide switches are under global. The store answers callbacks at once, so Get can return
 * right after DataStore.Get.
 */
using System;
using System.IO;
using System.Linq;
using GameJolt.API;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests
{
    /// <summary>
    /// Built by plain concatenation, so each part must match the game's keys character for
    /// character.
    /// </summary>
    static string Key(string type, string key, string value) => "{\"type\":\"" + type + "\",\"key\":\"" + key + "\",\"value\":\"" + value + "\"}";

    static string Get(string key)
    {
        string value = null;
        DataStore.Get(key, true, v => value = v);
        return value;
    }

    static void Set(string key, string value) => DataStore.Set(key, value, true, _ => { });

    /// <summary>
    /// Names the map, picks the preview option (1 writes, 0 keeps, 2 deletes the picture) and
    /// returns the screen text.
    /// </summary>
    static string SaveOnline(Play play, string name, int preview)
        => play.Run("key Escape", "click Save online", $"type saveGJMapName {name}", $"set saveGJPreview {preview}", "click Save online map", "show");

    [Fact]
    public void Gate_DisablesOnlineButtons_SignedOutOrOnAnOldVersion()
    {
        // Signed out, every online button in the pause menu is disabled.
        using (var signedOut = new Play())
            Assert.Contains("[Load online] (disabled)\n[Save]\n[Save online] (disabled)\n[Delete online] (disabled)", signedOut.Run("click Play", "click Terrain 0", "key Escape", "show"));
        // 0.7.1 disables Load online while 0.6.9 and 0.7.0 leave it on, so the game's version is
        // at least 0.7.0 and below 0.7.1.
        foreach (var (version, shown) in new[] { ("0.7.1", "[Load online] (disabled)"), ("0.6.9", "[Load online]\n"), ("0.7.0", "[Load online]\n") })
        {
            using var play = new Play("alice");
            Set(Key("global", "MinVersionRequired", "-1"), version);
            Assert.Contains(shown, play.Run("click Login", "click Play", "show"));
        }
    }

    [Fact]
    public void SaveOnline_StoresTheMapAndPreview_CountsNewNames_UpToTheLimit()
    {
        using var play = GameTests.Build("alice");
        // Another user's map, which must not show in alice's save list.
        Set(Key("map", "bob", "tower"), "1n0n");
        Assert.Contains("pauseErrorMessage: Save name required", SaveOnline(play, "", 0));
        SaveOnline(play, "pair", 1);
        // The stored map equals the local file's lines, each ended by n, and the counter rises to
        // 1.
        Assert.Equal(("0n2n0 0 0 -4 0 0 0n1 1 0 -4 0 0 0n", "1"), (Get(Key("map", "alice", "pair")), Get(Key("local", "alice", "-1"))));
        var preview = new Texture2D(0, 0);
        Assert.True(preview.LoadImage(Convert.FromBase64String(Get(Key("picture", "alice", "pair")))));
        Assert.Equal((240, 135), (preview.width, preview.height));
        Set(Key("picture", "alice", "pair"), "kept");
        var list = play.Run("key Escape", "click Save online", "show");
        Assert.Contains("[pair]", list);
        Assert.DoesNotContain("[tower]", list);
        // The local save lets the later Simulate start, which refuses unsaved changes.
        play.Run("key Escape", "click Save", "type saveMapName pair", "click Save map");
        SaveOnline(play, "pair", 0);
        // Saving the same name again with preview 0 keeps the picture and does not count twice.
        Assert.Equal(("kept", "1"), (Get(Key("picture", "alice", "pair")), Get(Key("local", "alice", "-1"))));
        play.Run("key Escape", "click Simulate", "key Escape", "click Replay", "frames 1");
        Assert.Equal(2, Engine.Objects.Count(o => o.name == "shape_1_prefab(Clone)"));
        SaveOnline(play, "pair", 2);
        Assert.Null(Get(Key("picture", "alice", "pair")));
        SaveOnline(play, "b", 0);
        SaveOnline(play, "c", 0);
        // Three maps are the limit: the fourth is refused, nothing is stored and the counter stays
        // 3.
        Assert.Contains("pauseErrorMessage: Online map limit reached", SaveOnline(play, "d", 0));
        Assert.Equal(("3", null), (Get(Key("local", "alice", "-1")), Get(Key("map", "alice", "d"))));
    }

    [Fact]
    public void LoadOnline_ListsEveryUsersMaps_WhileReadingIsAllowed_AndLoadsThem_UpToTheBlockLimit()
    {
        using var play = GameTests.Build("alice", folder => File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":30,\"block_limit\":2,\"mouse_sensitivity\":10,\"texture_pack\":\"Default\"}"));
        Set(Key("map", "bob", "tower"), "1n1n0 5 0 5 0 3 1n");
        // With AllowMapReading false the load list is empty.
        Set(Key("global", "AllowMapReading", "-1"), "false");
        SaveOnline(play, "pair", 1);
        Assert.DoesNotContain("By:", play.Run("key Escape", "click Load online", "show"));
        Set(Key("global", "AllowMapReading", "-1"), "true");
        Set(Key("map", "bob", "wall"), "0n3n0 1 0 1 0 0 0n1 2 0 1 0 0 0n2 3 0 1 0 0 0n");
        SaveOnline(play, "pair", 0);
        var list = play.Run("key Escape", "click Load online", "show");
        // With reading allowed, every user's maps are listed with their owner.
        Assert.Contains("[pair By: alice]", list);
        Assert.Contains("[tower By: bob]", list);
        Assert.NotNull(Play.Obj("LoadGJMapContentHolder").transform.GetChild(1).GetComponent<Image>().sprite);
        Assert.Contains("pauseErrorMessage: Select a map to load", play.Run("click Load online map", "show"));
        // Selecting a map keeps its full data-store key.
        Assert.Contains("loadGJMapName: " + Key("map", "bob", "tower"), play.Run("click tower By: bob", "show"));
        play.Run("click Load online map", "key Escape", "click Simulate", "key Escape", "click Replay", "frames 1");
        var block = Assert.Single(Engine.Objects, o => o.name == "shape_2_prefab(Clone)");
        // The tower's first field, 1, brings the island terrain; its one block sits at x 5, z 5.
        Assert.Equal((5f, 5f, 1), (block.transform.position.x, block.transform.position.z, Play.Count("island_terrain(Clone)")));
        DataStore.Delete(Key("map", "bob", "tower"), true, _ => { });
        // Once the loaded map's key is gone, an error says it was removed.
        Assert.Contains("pauseErrorMessage: This map has been removed from GameJolt", play.Run("key Escape", "click Simulate", "key Escape", "click Edit", "show"));
        play.Run("click Load online", "click wall By: bob", "click Load online map", "frames 1");
        // The three-block wall loads only two under block_limit 2, and the menu closes.
        Assert.Equal((2, 2, 0), (Play.Count("shape_1_prefab(Clone)"), Play.Get<Instantiation>("Player").get_count, Play.Get<GameMenu>("GameMenu").isPaused));
    }

    [Fact]
    public void DeleteOnline_RemovesTheUsersMapAndPicture_AndLowersTheCounter()
    {
        using var play = GameTests.Build("alice");
        Set(Key("map", "bob", "tower"), "1n0n");
        SaveOnline(play, "pair", 1);
        SaveOnline(play, "solo", 0);
        // Deleting with nothing selected gives an error; only alice's maps are listed.
        var list = play.Run("key Escape", "click Delete online", "click Delete online map", "show");
        Assert.Contains("[pair]\n[solo]\n", list);
        Assert.DoesNotContain("[tower]", list);
        Assert.Contains("pauseErrorMessage: No map selected", list);
        Assert.Contains("DeleteGJMapName: pair", play.Run("click pair", "show"));
        Assert.DoesNotContain("[pair]", play.Run("click Delete online map", "show"));
        // Deleting removes the map and its picture, lowering the counter from 2 to 1.
        Assert.Equal((null, null, "1"), (Get(Key("map", "alice", "pair")), Get(Key("picture", "alice", "pair")), Get(Key("local", "alice", "-1"))));
    }
}
