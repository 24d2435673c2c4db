/*
 * Plays the game end to end through Play, which feeds it scripted commands and returns the shown
 * screen as text. The commands are clicks on named buttons, key presses, held keys, input axes,
 * typed or set fields, and frame counts. A before callback gets the game's folder ahead of start,
 * so a test can seed Options.ini or a Maps folder; the game's own saves land in play.folder. The
 * checks read scene objects by name, components through Play.Get, map files and engine statics.
 * Build gives most tests a session with two blocks already placed, signed in or signed out.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class GameTests
{
    // one frame with the mouse moved, then one for the marker to follow
    static void Aim(Play play, float x, float y) => play.Run($"axis Mouse X {x}", $"axis Mouse Y {y}", "frames 1", "axis Mouse X 0", "axis Mouse Y 0", "frames 1");

    /// <summary>
    /// Where the aiming marker stands; after Build it is at (0,0,-5) while the blocks fill row z
    /// -4.
    /// </summary>
    static Vector3 Marker => Play.Obj("Marker").transform.position;

    /// <summary>
    /// Matches only clones of the named prefab among all live engine objects. The default, shape_1,
    /// is the shape Build places without choosing one.
    /// </summary>
    static GameObject[] Blocks(string shape = "shape_1") => Engine.Objects.Where(o => o.name == shape + "_prefab(Clone)").ToArray();

    // fills (0,0,-4) and (1,0,-4), aiming back at (0,0,-4)
    internal static Play Build(string user = null, Action<string> before = null)
    {
        // A null user leaves the session signed out; before is passed on to seed the folder.
        var play = new Play(user, before);
        // Login comes before Play, so a given user is signed in on entering the game; Terrain 0 is
        // the flat terrain.
        play.Run("click Login", "click Play", "click Terrain 0");
        Aim(play, 0, -5);
        // Holding Mouse1 while the aim moves one cell along x fills the dragged box, two cells, on
        // release.
        play.Run("down Mouse1");
        Aim(play, 1, 0);
        play.Run("up Mouse1");
        Aim(play, -1, 0);
        return play;
    }

    /// <summary>
    /// Checks that CreateTerrain destroys the current terrain before it creates the chosen one, so
    /// exactly one terrain stays in the scene.
    /// </summary>
    [Fact]
    public void NewMap_PlacesTheChosenTerrain_AndResumes()
    {
        using var play = Build();
        Assert.Equal(1, Play.Count("flat_terrain(Clone)"));
        play.Run("key Escape", "click New map", "click Terrain 1", "frames 1");
        // Terrain 1 is the island terrain, and localCopy holds the index given to LoadNewTerrain.
        Assert.Equal((0, 1, 1), (Play.Count("flat_terrain(Clone)"), Play.Count("island_terrain(Clone)"), Play.Get<CreateTerrain>("Player").localCopy));
        // New map also clears the blocks and leaves the game unpaused, isPaused being 0.
        Assert.Empty(Blocks());
        Assert.Equal(0, Play.Get<GameMenu>("GameMenu").isPaused);
    }

    [Fact]
    public void Building_FillsTheDraggedBox_RemovesIt_AndUndoes()
    {
        using var play = Build();
        // The sorted (x, z) pairs make the check independent of creation order.
        Assert.Equal(new[] { (0f, -4f), (1f, -4f) }, Blocks().Select(b => (b.transform.position.x, b.transform.position.z)).OrderBy(p => p));
        Assert.Equal(new Vector3(0, 0, -5), Marker);
        // A Mouse0 drag over the same box removes what Mouse1 placed.
        play.Run("down Mouse0");
        Aim(play, 1, 0);
        play.Run("up Mouse0", "frames 1");
        Assert.Empty(Blocks());
        // Each Z steps back one edit: the first restores the removed pair, the second undoes their
        // placement.
        play.Run("key Z");
        Assert.Equal(2, Blocks().Length);
        play.Run("key Z");
        Assert.Empty(Blocks());
    }

    [Fact]
    public void Building_RemovesOverCellsWithNothingBelow()
    {
        // The map file holds the terrain index, the block count, then one line per block; here two
        // blocks lie at x 240, two cells apart on z. Without Login the session is signed out.
        using var play = new Play(before: folder => File.WriteAllLines(Directory.CreateDirectory(Path.Combine(folder, "Maps")).FullName + "/far.map", new[] { "0", "2", "0 240 0 -4 0 0 0", "1 240 0 -2 0 0 0" }));
        // Holding LeftShift while moving right for 200 frames carries the player out to those far
        // blocks.
        play.Run("click Play", "click Terrain 0", "key Escape", "click Load", "click far", "click Load map", "down LeftShift", "axis Horizontal 1", "frames 200", "axis Horizontal 0", "up LeftShift");
        Aim(play, 0, -5);
        play.Run("down Mouse0");
        Aim(play, 0, 1.5f);
        play.Run("up Mouse0", "frames 1");
        Assert.Empty(Blocks());
    }

    [Fact]
    public void Building_StopsAt500ADrag_AndAtTheBlockLimit_WhenLoadingToo()
    {
        // From Build's two blocks, one wide drag adds only 500 more, giving 502.
        using var play = Build();
        play.Run("down Mouse1");
        Aim(play, 4.5f, 4.5f);
        play.Run("up Mouse1");
        Assert.Equal(502, Blocks().Length);
        using var limited = new Play(before: folder =>
        {
            // A block_limit of 3 caps the total, both for a drag and for loading a five-block map.
            File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":30,\"block_limit\":3,\"mouse_sensitivity\":10,\"texture_pack\":\"Default\"}");
            File.WriteAllLines(Directory.CreateDirectory(Path.Combine(folder, "Maps")).FullName + "/five.map", new[] { "0", "5" }.Concat(Enumerable.Range(0, 5).Select(i => $"{i} {i} 0 0 0 0 0")));
        });
        limited.Run("click Play", "click Terrain 0");
        Aim(limited, 0, -5);
        limited.Run("down Mouse1");
        Aim(limited, 4.5f, 4.5f);
        limited.Run("up Mouse1");
        Assert.Equal(3, Blocks().Length);
        limited.Run("key Escape", "click Load", "click five", "click Load map", "frames 1");
        // Loading stops at the limit too: three blocks, get_count agrees, and the menu is closed.
        Assert.Equal((3, 3, 0), (Blocks().Length, Play.Get<Instantiation>("Player").get_count, Play.Get<GameMenu>("GameMenu").isPaused));
    }

    [Fact]
    public void Building_UsesTheChosenShapeMaterialAndTurn()
    {
        using var play = Build();
        // Alpha3 selects shape_3, one scroll notch down gives the rock material, and R turns the
        // next block 90 degrees about y; the block's first child carries the mesh.
        play.Run("key Alpha3", "axis Mouse ScrollWheel -1", "frames 1", "axis Mouse ScrollWheel 0", "key R", "down Mouse1", "up Mouse1");
        var block = Assert.Single(Blocks("shape_3")).transform.GetChild(0);
        Assert.Equal(("rock_material", 90f), (block.GetComponent<MeshRenderer>().sharedMaterial.name, block.eulerAngles.y));
        // F opens a shape menu; clicking Shape 5 selects it, and a second F closes the menu before
        // placing.
        play.Run("key F");
        Assert.Contains("[Shape 5]", play.Run("click Shape 5", "show"));
        play.Run("key F", "down Mouse1", "up Mouse1");
        Assert.Single(Blocks("shape_5"));
    }

    [Fact]
    public void Pause_ShowsTheEditOrPhysicsMenu_AndResumes()
    {
        using var play = Build();
        // While editing, Escape offers Simulate; Resume closes the menu.
        Assert.Contains("[Simulate]", play.Run("key Escape", "show"));
        Assert.DoesNotContain("[Simulate]", play.Run("click Resume", "show"));
        // Simulate refuses unsaved changes, so the map is saved first; once simulating, the pause
        // menu offers Replay.
        play.Run("key Escape", "click Save", "type saveMapName pair", "click Save map", "key Escape", "click Simulate", "frames 1");
        Assert.Contains("[Replay]", play.Run("key Escape", "show"));
    }

    [Fact]
    public void Hud_ShowsCountersAndPreviews_AndFollowsTheSettings()
    {
        using var play = new Play();
        play.Run("click Options", "set showBlock true", "set showFPS true", "click Video", "set showVig false", "set showAA true", "click Apply", "click Back", "click Play");
        // No HUD lines show until a terrain is chosen.
        Assert.DoesNotContain("GUI", play.Show());
        play.Run("click Terrain 0", "frames 2");
        var gui = play.Show().Split('\n').Where(l => l.StartsWith("GUI")).ToArray();
        Assert.Equal(new[] { "GUI: Number of blocks: 0 / 9999", "GUI: Frames per second: 29", "GUI texture: shape_1_preview" }, gui.Take(3));
        Assert.Equal(new[] { "GUI texture: selected", "GUI texture: brick_texture" }, gui.Skip(7).Take(2));
        Assert.Equal(16, gui.Length);
        var profile = Play.Get<PostProcessingBehaviour>("Player").profile;
        // Vignette and anti-aliasing follow the toggles set above; motion blur and ambient
        // occlusion, left untouched, are off and on.
        Assert.Equal((false, true, false, true), (profile.vignette.enabled, profile.antialiasing.enabled, profile.motionBlur.enabled, profile.ambientOcclusion.enabled));
    }

    [Fact]
    public void Looking_UsesTheSensitivity_ClampsThePitch_AndMoving_FliesAtEachSpeed()
    {
        // Sensitivity 2 scales each axis step, so 5 on Mouse X turns 10 degrees.
        using var play = new Play(before: folder => File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":30,\"block_limit\":99,\"mouse_sensitivity\":2,\"texture_pack\":\"Default\"}"));
        play.Run("click Play", "axis Mouse X 5", "frames 1");
        var player = Play.Obj("Player").transform;
        // Before a terrain is chosen the view does not turn and the cursor stays free.
        Assert.Equal((0f, CursorLockMode.None), (player.eulerAngles.y, Cursor.lockState));
        play.Run("click Terrain 0", "axis Mouse X 0", "axis Mouse Y -100", "frames 1", "axis Mouse Y 0");
        // Mouse X 5 still acts this frame, giving yaw 10; Mouse Y -100 would tilt 200 degrees and
        // is clamped to pitch 85. Choosing a terrain locks the cursor.
        Assert.Equal((85f, 10f, CursorLockMode.Locked), (player.eulerAngles.x, player.eulerAngles.y, Cursor.lockState));
        // 42.5 times 2 is 85, bringing the pitch back to level so walking stays in the x-z plane.
        Aim(play, 0, 42.5f);
        var start = player.position;
        play.Run("down Q", "frames 9", "up Q", "down LeftShift", "down E", "frames 9", "up E", "up LeftShift", "down LeftAlt", "down E", "frames 9", "up E");
        // Nine frames each: Q sinks 3, LeftShift with E rises 12, LeftAlt with E rises 1, a net
        // rise of 10.
        Assert.Equal(start.y - 3 + 12 + 1, player.position.y, 3);
        play.Run("up LeftAlt", "axis Vertical 1", "frames 10", "axis Vertical 0", "axis Horizontal -1", "frames 10");
        // Forward then left for ten frames each covers 3 units apiece; at yaw 10 degrees (pi/18),
        // forward is (sin, cos) and left is (-cos, sin) on x and z.
        Assert.Equal(start.x + 3 * MathF.Sin(MathF.PI / 18) - 3 * MathF.Cos(MathF.PI / 18), player.position.x, 3);
        Assert.Equal(start.z + 3 * MathF.Cos(MathF.PI / 18) + 3 * MathF.Sin(MathF.PI / 18), player.position.z, 3);
        play.Run("key Escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void LocalMaps_SaveWithTheirPreviews_ListAndLoad()
    {
        using var play = Build();
        string maps = Path.Combine(play.folder, "Maps"), jpg = Path.Combine(maps, "pair.jpg");
        // Saving without a name is refused with a message.
        Assert.Contains("pauseErrorMessage: Save name required", play.Run("key Escape", "click Save", "click Save map", "show"));
        // savePreview 1 writes a 240 by 135 JPEG beside the map file.
        play.Run("type saveMapName pair", "set savePreview 1", "click Save map");
        Assert.Equal(new[] { "0", "2", "0 0 0 -4 0 0 0", "1 1 0 -4 0 0 0" }, File.ReadAllLines(Path.Combine(maps, "pair.map")));
        var preview = new Texture2D(0, 0);
        Assert.True(preview.LoadImage(File.ReadAllBytes(jpg)));
        Assert.Equal((240, 135), (preview.width, preview.height));
        // Replacing the preview with text shows that option 0 leaves an existing preview alone,
        // while option 2 deletes it.
        File.WriteAllText(jpg, "kept");
        play.Run("key Escape", "click Save", "type saveMapName pair", "set savePreview 0", "click Save map");
        Assert.Equal("kept", File.ReadAllText(jpg));
        play.Run("key Escape", "click Save", "type saveMapName pair", "set savePreview 2", "click Save map");
        Assert.False(File.Exists(jpg));
        // After a fresh save, New map on the island gives the load below something to replace.
        play.Run("key Escape", "click Save", "type saveMapName pair", "set savePreview 1", "click Save map", "key Escape", "click New map", "click Terrain 1", "key Escape", "click Load");
        Assert.Equal(240, Play.Obj("LoadMapContentHolder").transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
        Assert.Contains("pauseErrorMessage: Select a map to load", play.Run("click Load map", "show"));
        Assert.Contains("loadMapName: pair", play.Run("click pair", "show"));
        play.Run("click Load map", "frames 1");
        // Loading brings back both blocks and the flat terrain, replacing the island.
        Assert.Equal((2, 1), (Blocks().Length, Play.Count("flat_terrain(Clone)")));
    }

    [Fact]
    public void Simulation_NeedsASave_ThenAddsBodiesAndJoints_ThrowsAndReplays()
    {
        using var play = new Play();
        play.Run("click Play", "click Terrain 0", "key Alpha2", "axis Mouse ScrollWheel -1", "frames 2", "axis Mouse ScrollWheel 0");
        Aim(play, 0, -5);
        play.Run("down Mouse1");
        Aim(play, 1, 0);
        play.Run("up Mouse1");
        // Simulate refuses the unsaved blocks.
        Assert.Contains("pauseErrorMessage: Map changes need to be saved first", play.Run("key Escape", "click Simulate", "show"));
        play.Run("click Save", "type saveMapName pair", "click Save map", "key Escape", "click Simulate", "frames 1");
        var blocks = Blocks("shape_2").Select(b => b.transform.GetChild(0).gameObject).OrderBy(b => b.transform.position.x).ToArray();
        // Each block's mesh child gains a Rigidbody of mass 2 and a convex MeshCollider, with no
        // BoxCollider.
        Assert.All(blocks, b => Assert.Equal((2f, false, true), (b.GetComponent<Rigidbody>().mass, b.GetComponent<BoxCollider>() != null, b.GetComponent<MeshCollider>().convex)));
        var joints = blocks.Select(b => Assert.Single(b.GetComponents<FixedJoint>())).ToArray();
        // Sorted by x, each of the two neighbors holds one FixedJoint whose connected body is the
        // other.
        Assert.Equal(new[] { blocks[1].GetComponent<Rigidbody>(), blocks[0].GetComponent<Rigidbody>() }, joints.Select(j => j.connectedBody));
        Assert.All(joints, j => Assert.Equal((500f, 500f), (j.breakForce, j.breakTorque)));
        // Mouse1 throws a ball, Mouse0 a bomb.
        play.Run("key Mouse1", "key Mouse0");
        Assert.Equal((1, 1), (Play.Count("ball(Clone)"), Play.Count("bomb(Clone)")));
        play.Run("key F", "frames 30");
        // F slows time: after 30 frames the time scale lies between 0.2 and 0.4.
        Assert.InRange(Time.timeScale, 0.2f, 0.4f);
        play.Run("key Escape", "click Replay", "frames 1");
        // Replay clears thrown balls and rebuilds the bodies in physics mode; Edit strips the
        // bodies but keeps both blocks.
        Assert.Equal((0, 2, true), (Play.Count("ball(Clone)"), Blocks("shape_2").Count(b => b.transform.GetChild(0).GetComponent<Rigidbody>()), Play.Get<Instantiation>("Player").isPhysx));
        play.Run("key Escape", "click Edit", "frames 1");
        Assert.Equal((0, 2, false), (Blocks("shape_2").Count(b => b.transform.GetChild(0).GetComponent<Rigidbody>()), Blocks("shape_2").Length, Play.Get<Instantiation>("Player").isPhysx));
    }

    [Fact]
    public void Scenery_JunkRemoverDestroysFallenBalls_AndTheWaterMoves()
    {
        using var play = new Play();
        // The island map is saved with no blocks only so Simulate can start.
        play.Run("click Play", "click Terrain 1", "axis Horizontal 1", "frames 100", "axis Horizontal 0", "key Escape", "click Save", "type saveMapName empty", "click Save map", "key Escape", "click Simulate");
        var water = Play.Get<MeshRenderer>("Water").material;
        float offset = water.GetTextureOffset("_MainTex").x;
        Aim(play, 0, -8.5f);
        Assert.True(water.GetTextureOffset("_MainTex").x > offset);
        play.Run("down Mouse1");
        Assert.Equal(1, Play.Count("ball(Clone)"));
        play.Run("up Mouse1", "frames 2");
        // A ball thrown while looking down is gone two frames later.
        Assert.Equal(0, Play.Count("ball(Clone)"));
    }

    [Fact]
    public void MainMenu_ReturnsWithTheSettingsKept()
    {
        using var play = new Play();
        var kept = Play.Get<SettingsTransfer>("SettingsTransfer");
        // Back in the menu scene the same SettingsTransfer remains, alone, with time scale 1.
        Assert.StartsWith("menu_scene", play.Run("click Play", "click Terrain 0", "key Escape", "click Main menu", "frames 1", "show"));
        Assert.Same(kept, Play.Get<SettingsTransfer>("SettingsTransfer"));
        Assert.Equal((1, 1f), (Play.Count("SettingsTransfer"), Time.timeScale));
    }

    [Fact]
    public void Simulation_WithExperimentalPhysics_GivesEachBlockOneStaticJoint()
    {
        // With experimental_physics each block's one joint has no connected body, which in Unity
        // anchors it to the world.
        using var play = Build(before: folder => File.WriteAllText(Path.Combine(folder, "Options.ini"), "{\"frames_per_second\":30,\"block_limit\":99,\"mouse_sensitivity\":10,\"texture_pack\":\"Default\",\"experimental_physics\":true}"));
        play.Run("key Escape", "click Save", "type saveMapName pair", "click Save map", "key Escape", "click Simulate", "frames 1");
        Assert.All(Blocks(), b => Assert.Null(Assert.Single(b.transform.GetChild(0).gameObject.GetComponents<FixedJoint>()).connectedBody));
        Assert.Equal((2, 2), (Blocks().Length, Physics.defaultSolverIterations));
    }
}
