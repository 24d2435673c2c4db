using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class GameTests
{
    // one frame with the mouse moved, then one for the marker to follow
    static void Aim(Play play, float x, float y) => play.Run($"axis Mouse X {x}", $"axis Mouse Y {y}", "frames 1", "axis Mouse X 0", "axis Mouse Y 0", "frames 1");

    static Vector3 Marker => Play.Obj("Marker").transform.position;

    static GameObject[] Blocks(string shape = "shape_1") => Engine.Objects.Where(o => o.name == shape + "_prefab(Clone)").ToArray();

    // fills (0,0,-4) and (1,0,-4), aiming back at (0,0,-4)
    static Play Build(string user = null)
    {
        var play = new Play(user);
        play.Run("click Login", "click Play", "click Terrain 0");
        Aim(play, 0, -5);
        play.Run("down Mouse1");
        Aim(play, 1, 0);
        play.Run("up Mouse1");
        Aim(play, -1, 0);
        return play;
    }

    [Fact]
    public void NewMap_PlacesTheChosenTerrain_AndResumes()
    {
        using var play = Build();
        Assert.Equal(1, Play.Count("flat_terrain(Clone)"));
        play.Run("key Escape", "click New map", "click Terrain 1", "frames 1");
        Assert.Equal((0, 1, 1), (Play.Count("flat_terrain(Clone)"), Play.Count("island_terrain(Clone)"), Play.Get<CreateTerrain>("Player").localCopy));
        Assert.Empty(Blocks());
        Assert.Equal(0, Play.Get<GameMenu>("GameMenu").isPaused);
    }

    [Fact]
    public void Building_FillsTheDraggedBox_RemovesIt_AndUndoes()
    {
        using var play = Build();
        Assert.Equal(new[] { (0f, -4f), (1f, -4f) }, Blocks().Select(b => (b.transform.position.x, b.transform.position.z)).OrderBy(p => p));
        Assert.Equal(new Vector3(0, 0, -5), Marker);
        play.Run("down Mouse0");
        Aim(play, 1, 0);
        play.Run("up Mouse0", "frames 1");
        Assert.Empty(Blocks());
        play.Run("key Z");
        Assert.Equal(2, Blocks().Length);
        play.Run("key Z");
        Assert.Empty(Blocks());
    }

    [Fact]
    public void Building_StopsAt500ADrag_AndAtTheBlockLimit()
    {
        using var play = Build();
        play.Run("down Mouse1");
        Aim(play, 4.5f, 4.5f);
        play.Run("up Mouse1");
        Assert.Equal(502, Blocks().Length);
        using var limited = new Play(before: folder => File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":30,\"block_limit\":3,\"mouse_sensitivity\":10,\"texture_pack\":\"Default\"}"));
        limited.Run("click Play", "click Terrain 0");
        Aim(limited, 0, -5);
        limited.Run("down Mouse1");
        Aim(limited, 4.5f, 4.5f);
        limited.Run("up Mouse1");
        Assert.Equal(3, Blocks().Length);
    }

    [Fact]
    public void Building_UsesTheChosenShapeMaterialAndTurn()
    {
        using var play = Build();
        play.Run("key Alpha3", "axis Mouse ScrollWheel -1", "frames 1", "axis Mouse ScrollWheel 0", "key R", "down Mouse1", "up Mouse1");
        var block = Assert.Single(Blocks("shape_3")).transform.GetChild(0);
        Assert.Equal(("rock_material", 90f), (block.GetComponent<MeshRenderer>().sharedMaterial.name, block.eulerAngles.y));
        play.Run("key F");
        Assert.Equal(0, Play.Get<Instantiation>("Player").getPaused);
        Assert.Contains("[Shape 5]", play.Run("click Shape 5", "show"));
        play.Run("key F", "down Mouse1", "up Mouse1");
        Assert.Single(Blocks("shape_5"));
    }

    [Fact]
    public void Pause_ShowsTheEditOrPhysicsMenu_AndResumes()
    {
        using var play = Build();
        Assert.Contains("[Simulate]", play.Run("key Escape", "show"));
        Assert.DoesNotContain("[Simulate]", play.Run("click Resume", "show"));
        play.Run("key Escape", "click Save", "type saveMapName pair", "click Save map", "key Escape", "click Simulate", "frames 1");
        Assert.Contains("[Replay]", play.Run("key Escape", "show"));
    }
}
