/*
 * Checks finer rules of the same scene by calling Main, UIManager and Info directly rather than
 * sending messages. These rules cover which zone a touch falls in, which optional panel parts
 * appear, the field of view limits, title colour parsing, dropping a second show, one reload per
 * scene, and failed downloads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests : SceneTest
{
    /// <summary>
    /// Returns true only if the given panel, and no other, is active right after OpenUI. It then
    /// closes everything and waits, so the next call starts with no panel active.
    /// </summary>
    static bool OpensPanel(float x, int panel)
    {
        GameObject tile = new GameObject("0");
        tile.transform.localPosition = new Vector3(x, 0, 0);
        main.OpenUI(tile.transform);
        bool opened = main.b_Active[panel] && main.b_Active.Count(a => a) == 1;
        Run(3.5f);
        main.CloseAllUI();
        Run(1.1f);
        return opened;
    }

    [Fact]
    public void ZoneStartsAtItsLineAndAGapFallsToPanelZero()
    {
        Assert.True(OpensPanel(setting.f_Line[2], 1));
        Assert.True(OpensPanel(setting.f_Line[10], 5));
        float line = setting.f_Line[2];
        setting.f_Line[2] = line + 100;
        Assert.True(OpensPanel(line + 50, 0));
        setting.f_Line[2] = line;
    }

    [Fact]
    public void PanelShowsQrAndMoreDotsOnlyWhenTheEntryHasThem()
    {
        Panel(0).OpenUI("1");
        Panel(1).OpenUI("2");
        Run(2.5f);
        Assert.True(Panel(0).G_QR.activeSelf && Panel(0).G_More.activeSelf && Panel(0).G_MoreDot.activeSelf);
        Assert.NotNull(Panel(0).G_QR.GetComponent<RawImage>().texture);
        // Entry 1 has a QR code and more dots; entry 2 has neither.
        Assert.False(Panel(1).G_QR.activeSelf || Panel(1).G_More.activeSelf || Panel(1).G_MoreDot.activeSelf);
    }

    [Fact]
    public void FieldOfViewStaysWithin50And70AndOnlyInPano()
    {
        Camera camera = main.T_PanoCamera.GetComponent<Camera>();
        main.PanoRotate("1");
        main.PanoRotate("Up");
        // Outside Pano, PanoRotate changes neither the field of view nor the angles. In Pano,
        // repeated steps stop at 50 in one direction and 70 in the other.
        Assert.Equal(60, camera.fieldOfView);
        Assert.Equal(Vector3.zero, main.T_PanoCamera.localEulerAngles);
        main.S_State = Main.State.Pano;
        for (int i = 0; i < 30; i++)
            main.PanoRotate("1");
        Assert.Equal(50, camera.fieldOfView);
        for (int i = 0; i < 30; i++)
            main.PanoRotate("-1");
        Assert.Equal(70, camera.fieldOfView);
    }

    [Fact]
    public void TitleColourTakesAHashOrA0xPrefix()
    {
        string[] colours = setting.s_TitleBGColor;
        foreach (string colour in new[] { "0x11223344", "#55667788" })
        {
            setting.s_TitleBGColor = new[] { colour };
            Assert.Equal(FromHex(colour), ShownTile().G_TitleBG.GetComponent<Image>().color);
        }
        setting.s_TitleBGColor = colours;
    }

    static Color FromHex(string hex)
    {
        // Only the last 8 hex digits are used, so a "0x" or "#" prefix is dropped. "#55667788"
        // gives RGBA bytes 85, 102, 119, 136.
        byte[] b = System.Convert.FromHexString(hex.Substring(hex.Length - 8));
        return new Color32(b[0], b[1], b[2], b[3]);
    }

    [Fact]
    public void SecondShowIsDroppedWhileOneRuns()
    {
        main.OpenAllUI("http://localhost:8080/cover2.png");
        Run(5.5f);
        // The second show arrives while the first is still running, so every panel is expected to
        // end up showing entry 2.
        main.OpenAllUI("http://localhost:8080/cover0.png");
        Run(6.5f);
        Assert.All(main.G_UI, ui => Assert.True(ui.GetComponent<UIManager>().b_Show && ui.GetComponent<UIManager>().i_Index == 2));
    }

    [Fact]
    public void ReloadRunsOncePerScene()
    {
        Main first = main;
        first.Reload();
        Host.Frame(0);
        Host.Frame(0);
        Main second = main;
        Assert.NotSame(first, second);
        // Reload on the Main of a scene that has already been replaced does nothing. The current
        // Main can still reload once.
        first.Reload();
        Host.Frame(0);
        Host.Frame(0);
        Assert.Same(second, main);
        second.Reload();
        Host.Frame(0);
        Host.Frame(0);
        Assert.NotSame(second, main);
    }

    [Fact]
    public void FailedPanoDownloadIsLoggedAndShowsNothing()
    {
        Info.Instance.DownLoadPano("http://localhost:8080/missing.png");
        // A 404 is logged with its URL, and the pano stays hidden while the state remains Idle.
        Until(() => log.ToString().Contains("Pano download failed: http://localhost:8080/missing.png 404"));
        Assert.False(main.G_Pano.transform.parent.gameObject.activeSelf);
        Assert.Equal(Main.State.Idle, main.S_State);
    }
}
