/*
 * Runs the "Main" scene under a host whose frames are stepped by hand, and checks startup, tile
 * cycles, touch panels, calibration keys, MQTT messages and scene reloads. Every test builds a
 * SceneTest, which loads the scene, sends Console output into a StringWriter, waits until each
 * content entry has a cover, then runs 1.1 game seconds. Tests move time forward in two ways:
 * Until steps frames without game time so background I/O can finish, and Run steps 0.05 s frames
 * while measuring game time. Send publishes under a fixed topic prefix, and Count searches the
 * captured output. Time, Console and the loaded scene are shared by the whole process, so the
 * assembly runs its tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MqttLib;
using TouchScript.InputSources;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the scene "Main" through the example, as the program does, and waits until its content is in
/// and the panels are ready.
/// </summary>
public abstract class SceneTest
{
    /// <summary>
    /// Holds all Console output written after the constructor's second frame. Count and the
    /// Contains checks search this text, so a message that is expected only once must be written
    /// after that point.
    /// </summary>
    protected readonly StringWriter log = new StringWriter();

    /// <summary>
    /// Time.timeScale is static and outlives each test, so it is set back to 1 before the scene
    /// loads. Console output from the first frame still goes to the previous writer and is not
    /// counted.
    /// </summary>
    protected SceneTest()
    {
        Time.timeScale = 1;
        MainScene.Register();
        SceneManager.LoadScene("Main");
        Host.Frame(0);
        Console.SetOut(log);
        Host.Frame(0);
        Until(() => Info.Instance.LI_Info.Count > 0 && Info.Instance.LI_Info.All(e => e.Cover != null));
        // The panels' closing at start is over.
        Run(1.1f);
    }

    protected static Main main => Main.Instance;
    protected static LocalSetting setting => LocalSetting.Default;
    /// <summary>
    /// Returns the UIManager of the i-th entry in main.G_UI, so i must be a valid index into that
    /// array.
    /// </summary>
    protected static UIManager Panel(int i) => main.G_UI[i].GetComponent<UIManager>();

    /// <summary>Frames of step 0 until the condition holds: I/O finishes while game time stands still.</summary>
    protected static void Until(Func<bool> condition)
    {
        // A Stopwatch measures wall time here because frames of step 0 never move Time.time. The
        // loop fails the test after 10 real seconds. The 2 ms sleep gives background work time
        // between frames.
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Host.Frame(0);
            Thread.Sleep(2);
        }
    }

    /// <summary>Frames of 0.05 s for the given game seconds, or until the condition holds.</summary>
    protected static void Run(float seconds, Func<bool> until = null)
    {
        // The condition is checked before each frame, so no frame runs if it already holds. For
        // example, if each frame adds 0.05, Run(1) starting at Time.time 3.0 steps until Time.time
        // reaches 4.0, which is about 20 frames.
        for (float end = Time.time + seconds; Time.time < end && (until == null || !until());)
            Host.Frame(0.05f);
    }

    /// <summary>The first tile that shows from now on.</summary>
    protected static Pic ShownTile()
    {
        // Takes a snapshot of the tiles with zero x scale, then waits up to 9 game seconds for any
        // of them to grow. If none grows, First throws and the test fails.
        Pic[] hidden = MainScene.Tiles.Where(t => t.transform.localScale.x == 0).ToArray();
        Run(9, () => hidden.Any(t => t.transform.localScale.x > 0));
        return hidden.First(t => t.transform.localScale.x > 0);
    }

    protected static void Send(string topic, string payload) =>
        UnityEngine.Object.FindObjectOfType<MqttHelper>().Publish("braranor/270/flyput/" + topic, payload);

    protected static void Press(KeyCode key)
    {
        Host.KeyDown(key);
        Host.Frame(0);
    }

    /// <summary>
    /// Counts non-overlapping matches: a log of "xAyAz" split on "A" gives three pieces, so
    /// Count("A") is 2.
    /// </summary>
    protected int Count(string text) => log.ToString().Split(text).Length - 1;
}

public class JobTests : SceneTest
{
    [Fact]
    public void StartUpPlacesLinesShowsTouchPointsAndSetsTheRemapper()
    {
        for (int i = 0; i < main.G_ChangeLine.Length; i++)
            Assert.Equal(setting.f_Line[i], main.G_ChangeLine[i].transform.localPosition.x);
        Assert.Equal(setting.b_TuioShowPoint, main.G_Touch.activeSelf);
        ICoordinatesRemapper remapper = UnityEngine.Object.FindObjectOfType<TuioInput>().CoordinatesRemapper;
        // Checks that the remapper sends x 960 to 1920 at this point.
        Assert.Equal(1920, remapper.Remap(new Vector2(960, 100)).x);
    }

    [Fact]
    public void ContentComesFromTheWebService()
    {
        Assert.Equal(Main.State.Idle, main.S_State);
        Assert.Equal(new[] { "Old Railway Station", "City God Temple", "Harbour Lighthouse" }, Info.Instance.LI_Info.Select(e => e.Title));
        // The third entry has an empty QR URL, and each cover texture is named by the URL it came
        // from.
        Assert.Equal(string.Empty, Info.Instance.LI_Info[2].QRUrl);
        Assert.Equal("http://localhost:8080/cover1.png", Info.Instance.LI_Info[1].Cover.texture.name);
    }

    [Fact]
    public void TilesFloatThroughTheirCycle()
    {
        Pic tile = ShownTile();
        // A tile's name is its index in LI_Info.
        Info.Entry entry = Info.Instance.LI_Info[int.Parse(tile.name)];
        Assert.Same(entry.Cover, tile.G_Img.GetComponent<Image>().sprite);
        Assert.Equal(entry.Title, tile.G_Title.GetComponent<Text>().text);
        Assert.Equal(0.8f, tile.G_TitleBG.GetComponent<Image>().color.a, 3);
        Run(setting.f_ScaleTime);
        Assert.InRange(tile.transform.localScale.x, setting.f_MinSize, setting.f_MaxSize);
        Assert.Equal(1, tile.GetComponent<CanvasGroup>().alpha);
        // These timings follow the tile's phases. After f_ScaleTime its size lies between the min
        // and max and it is fully opaque. Halfway through the fade its alpha is between 0.3 and
        // 0.7. With 0.1 s of margin after the fade ends, it has shrunk and is in the Reset state.
        Run(setting.f_WaitTime + setting.f_FadeOutTime / 2);
        Assert.InRange(tile.GetComponent<CanvasGroup>().alpha, 0.3f, 0.7f);
        Run(setting.f_FadeOutTime / 2 + 0.1f);
        Assert.True(tile.transform.localScale.x < 0.2f && tile.S_State == Pic.State.Reset);
    }

    [Fact]
    public void TouchOpensTheZonesPanelUntilItClosesItself()
    {
        Pic tile = ShownTile();
        // Each zone is 640 units wide, so x 700 gives zone 1. The cursor position is normalised by
        // Main.maxWidth and Screen.height, and y is flipped.
        int zone = (int)(tile.transform.localPosition.x / 640);
        UnityEngine.Object.FindObjectOfType<TuioInput>().AddCursor(tile.transform.localPosition.x / Main.maxWidth, 1 - tile.transform.localPosition.y / Screen.height);
        UIManager panel = Panel(zone);
        Info.Entry entry = Info.Instance.LI_Info[int.Parse(tile.name)];
        Assert.True(panel.b_Show && main.b_Active[zone]);
        // Sends a second open at the same spot, using the next entry index (an index of 2 becomes
        // "0"). The later title check expects the open panel to keep showing the first entry.
        GameObject other = new GameObject(((panel.i_Index + 1) % 3).ToString());
        other.transform.localPosition = tile.transform.localPosition;
        main.OpenUI(other.transform);
        Run(2.5f);
        Assert.Equal(entry.Title, panel.G_Title.GetComponent<Text>().text);
        Assert.Equal(entry.Description, panel.G_Describe.GetComponent<Text>().text);
        Assert.Equal(1.2f, panel.transform.localScale.y, 3);
        // By now about f_CloseTime + 1.5 s have passed since the open and the panel still shows.
        // After 2.5 s more it has closed itself and freed the zone.
        Run(setting.f_CloseTime - 1);
        Assert.True(panel.b_Show);
        Run(2.5f);
        Assert.False(panel.b_Show || main.b_Active[zone]);
    }

    [Fact]
    public void CalibrationMovesTheSelectedLineAndSavesIt()
    {
        // Save writes LocalSetting.json, which later tests read, so the starting line position is
        // put back at the end.
        float start = setting.f_Line[0];
        Press(KeyCode.Q);
        Assert.All(main.G_ChangeLine, line => Assert.True(line.activeSelf));
        Assert.Equal(Color.green, main.G_ChangeLine[0].GetComponent<Image>().color);
        foreach (KeyCode key in new[] { KeyCode.D, KeyCode.A })
        {
            float from = Time.time, before = setting.f_Line[0];
            Host.Hold(key, true);
            Run(1);
            Host.Hold(key, false);
            // The line moves 100 units per game second, in the plus direction for D and the minus
            // direction for A. For example, 640 held on D for 1.0 s becomes 740. The measured
            // elapsed time is used because Run can take one extra frame. The saved JSON is
            // compared to 2 decimal places.
            float expected = before + (key == KeyCode.D ? 100 : -100) * (Time.time - from);
            Assert.Equal(expected, main.G_ChangeLine[0].transform.localPosition.x, 2);
            string saved = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LocalSetting.json"));
            Assert.Equal(expected, System.Text.Json.JsonDocument.Parse(saved).RootElement.GetProperty("f_Line")[0].GetSingle(), 2);
        }
        // Each Q moves the selection one line along, turning the previous line red and the new one
        // green. In total Length + 1 presses hide every line, leave debug mode and set the
        // selected line back to 0.
        Press(KeyCode.Q);
        Assert.Equal(Color.red, main.G_ChangeLine[0].GetComponent<Image>().color);
        Assert.Equal(Color.green, main.G_ChangeLine[1].GetComponent<Image>().color);
        for (int i = 1; i < main.G_ChangeLine.Length; i++)
            Press(KeyCode.Q);
        Assert.All(main.G_ChangeLine, line => Assert.False(line.activeSelf));
        Assert.False(main.b_Debug);
        Assert.Equal(0, main.i_DebugLine);
        setting.f_Line[0] = start;
        setting.Save();
    }

    [Fact]
    public void QTogglesTheTimeScale()
    {
        Press(KeyCode.Q);
        Assert.Equal(5, Time.timeScale);
        Press(KeyCode.Q);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void OpenShowsThePanoPictureWithTheViewReset()
    {
        // The view is turned first so the reset to zero can be seen.
        main.T_PanoCamera.localEulerAngles = new Vector3(10, 20, 0);
        Send("open", "{\"type\":4,\"path\":\"http://localhost:8080/pano.png\"}");
        Until(() => main.S_State == Main.State.Pano);
        Assert.True(main.G_Pano.transform.parent.gameObject.activeSelf);
        Assert.Equal("http://localhost:8080/pano.png", main.G_Pano.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal(Vector3.zero, main.T_PanoCamera.localEulerAngles);
    }

    [Fact]
    public void ControlTurnsAndZoomsThePano()
    {
        main.S_State = Main.State.Pano;
        Send("control", "{\"dir\":4,\"frame\":1}");
        Until(() => main.T_PanoCamera.localEulerAngles.y == 5);
        Assert.Equal(59, main.T_PanoCamera.GetComponent<Camera>().fieldOfView);
    }

    [Fact]
    public void CloseHidesThePano()
    {
        // A 1x1 texture makes the pano visible without a download.
        main.ShowPano(new Texture2D(1, 1));
        main.S_State = Main.State.Pano;
        Send("pano/close", string.Empty);
        Until(() => main.S_State == Main.State.Idle);
        Assert.False(main.G_Pano.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void ShowClosesAllThenOpensTheEntryOnEveryPanel()
    {
        Panel(0).OpenUI("0");
        Run(3);
        Assert.True(Panel(0).b_Show);
        Send("content/show", "{}");
        // Waiting for "Get {}" makes sure the empty message has been handled before the real show
        // arrives. After that, panel 0 closes first and then every panel opens on entry 1.
        Until(() => Count("Get {}") > 0);
        Send("content/show", "{\"title\":\"City God Temple\",\"cover_url\":\"http://localhost:8080/cover1.png\"}");
        Until(() => main.b_Open);
        Run(5.5f);
        Assert.False(Panel(0).b_Show);
        Run(1);
        for (int i = 0; i < main.G_UI.Length; i++)
            Assert.True(Panel(i).b_Show && Panel(i).i_Index == 1 && main.b_Active[i]);
    }

    [Fact]
    public void CloseAllShowClosesEveryPanel()
    {
        for (int i = 0; i < main.G_UI.Length; i++)
            Panel(i).OpenUI("0");
        Run(3);
        Assert.All(main.G_UI, ui => Assert.True(ui.GetComponent<UIManager>().b_Show));
        Send("pano/closeAllShow", string.Empty);
        // Waits until panel 5 is animating, then gives the closing 1.1 s.
        Until(() => Panel(5).b_Ani);
        Run(1.1f);
        Assert.All(main.G_UI, ui => Assert.False(ui.GetComponent<UIManager>().b_Show));
    }

    [Fact]
    public void ContentChangeReloadsTheSceneAndTheContent()
    {
        Main before = main;
        Info info = Info.Instance;
        Send("content/change", string.Empty);
        Until(() => main != before && Info.Instance != info && Info.Instance.LI_Info.Count == 3);
    }

    [Fact]
    public void KeysPublishTheTestMessages()
    {
        main.S_State = Main.State.Pano;
        // Each key is checked through the effect of its message: C returns from Pano, W starts
        // panel 2 animating, T opens a show with cover0, and R reloads the scene.
        Press(KeyCode.C);
        Until(() => main.S_State == Main.State.Idle);
        Panel(2).OpenUI("0");
        Run(3);
        Press(KeyCode.W);
        Until(() => Panel(2).b_Ani);
        Press(KeyCode.T);
        Until(() => main.b_Open);
        Assert.Contains("\"cover_url\":\"http://localhost:8080/cover0.png\"", log.ToString());
        Main before = main;
        Press(KeyCode.R);
        Until(() => main != before);
    }

    [Fact]
    public void SenderPanelPublishesOpenAndControl()
    {
        MqttSender sender = UnityEngine.Object.FindObjectOfType<MqttSender>();
        sender.ChangeFile(new GameObject("Video"));
        // "Video" publishes one message of type 2, and the download it starts fails exactly once.
        Until(() => Count("\"type\":2") == 1 && Count("Pano download failed") == 1);
        main.S_State = Main.State.Pano;
        sender.Ctrl(new GameObject("Up"));
        Until(() => main.T_PanoCamera.localEulerAngles.x == -5);
        sender.Ctrl(new GameObject("Play"));
        Until(() => Count("\"playOrPause\":true") == 1);
    }

    [Fact]
    public void MqttLinkReconnectsResubscribesAndDisconnects()
    {
        Assert.Equal(1, Count("Client connected"));
        // Reads the private _client field with reflection. After the forced disconnect, a second
        // "Client connected" and a pano/close that still works show that the link reconnected and
        // subscribed again. The scene unload and Host.Quit each log one disconnect.
        IMqtt client = (IMqtt)typeof(MqttHelper).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<MqttHelper>());
        client.Disconnect();
        Until(() => Count("Client connected") == 2);
        main.S_State = Main.State.Pano;
        Send("pano/close", string.Empty);
        Until(() => main.S_State == Main.State.Idle);
        SceneManager.LoadScene("Main");
        Host.Frame(0);
        Host.Frame(0);
        Assert.Equal(1, Count("Client disconnected"));
        Host.Quit();
        Assert.Equal(2, Count("Client disconnected"));
    }
}
