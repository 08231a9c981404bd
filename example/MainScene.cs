/*
 * Builds the scene registered as "Main": a canvas carrying the TUIO input, the Main object with
 * its touch marker and twelve hidden lines, twelve tiles in two rows, six panels, a hidden pano
 * sphere and camera, and the MQTT, content, web service and scene-manager components. Register has
 * to run before the scene is loaded, and Host runs Build again on every load of "Main", which also
 * replaces the static Tiles array. A touch reported by the TUIO input opens the nearest tile that
 * is showing through Main.Instance.OpenUI.
 */
using System.Linq;
using TouchScript.InputSources;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity's part for the scene "Main": its objects and every reference the scripts read, as the scene
/// holds them.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// Replaced by a new array on every Build; the tap handler keeps the array of the build that
    /// wired it.
    /// </summary>
    public static Pic[] Tiles;

    public static void Register()
    {
        Host.Register("Main", Build);
    }

    /// <summary>
    /// Makes a child object of parent named name with one new T on it and returns that component,
    /// so callers reach the object through its gameObject.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        return g.AddComponent<T>();
    }

    static void Build()
    {
        // TuioInput scales a cursor's 0..1 coordinates by these values, so a touch arrives in
        // 0..1920 by 0..1080 unless a remapper changes it.
        Screen.width = 1920;
        Screen.height = 1080;
        Canvas canvas = new GameObject("TuioCanvas").AddComponent<Canvas>();
        canvas.pixelRect = new Rect(0, 0, 3840, 2160);
        TuioInput tuio = canvas.gameObject.AddComponent<TuioInput>();

        GameObject game = new GameObject("Main");
        Main main = game.AddComponent<Main>();
        main.tuioVisualizer = canvas;
        main.b_Active = new bool[6];
        main.G_Touch = Add<Image>("TouchPoints", canvas.transform).gameObject;
        main.G_ChangeLine = new GameObject[12];
        for (int i = 0; i < main.G_ChangeLine.Length; i++)
        {
            main.G_ChangeLine[i] = Add<Image>("Line" + i, canvas.transform).gameObject;
            main.G_ChangeLine[i].SetActive(false);
        }

        // Tiles: local x is the canvas pixel x, two to a zone.
        Transform tileParent = new GameObject("Tiles").transform;
        tileParent.parent = canvas.transform;
        Pic[] tiles = Tiles = new Pic[12];
        for (int i = 0; i < tiles.Length; i++)
        {
            tiles[i] = Add<Pic>("Tile" + i, tileParent);
            tiles[i].gameObject.AddComponent<CanvasGroup>();
            // Tile i sits at x 160 + 320i, from 160 for tile 0 to 3680 for tile 11, with even
            // tiles at y 270 and odd ones at y 810.
            tiles[i].transform.localPosition = new Vector3(160 + 320 * i, i % 2 == 0 ? 270 : 810, 0);
            tiles[i].G_Img = Add<Image>("Cover", tiles[i].transform).gameObject;
            tiles[i].G_TitleBG = Add<Image>("TitleBG", tiles[i].transform).gameObject;
            tiles[i].G_Title = Add<Text>("Title", tiles[i].transform).gameObject;
        }
        // The tap wiring: a touch opens the nearest tile that shows.
        tuio.Touched += point =>
        {
            // Tiles with an x scale of 0 or less are left out, and the smallest squared distance
            // wins, with ties going to the lower index because OrderBy is stable. A touch at (500,
            // 300) gives tile 0 116500, tile 1 (480, 810) 260500 and tile 2 (800, 270) 90900, so
            // tile 2 opens.
            Pic tile = tiles.Where(t => t.transform.localScale.x > 0).OrderBy(t =>
                (t.transform.localPosition.x - point.x) * (t.transform.localPosition.x - point.x) +
                (t.transform.localPosition.y - point.y) * (t.transform.localPosition.y - point.y)).FirstOrDefault();
            // FirstOrDefault gives null when every tile is hidden, and the touch then does
            // nothing.
            if (tile != null)
                Main.Instance.OpenUI(tile.transform);
        };

        Transform panelParent = new GameObject("Panels").transform;
        panelParent.parent = canvas.transform;
        main.G_UI = new GameObject[6];
        for (int i = 0; i < main.G_UI.Length; i++)
        {
            UIManager ui = Add<UIManager>(i.ToString(), panelParent);
            // Panel i is centred at x 320 + 640i, from 320 to 3520, all at y 540.
            ui.transform.localPosition = new Vector3(320 + 640 * i, 540, 0);
            ui.encoder = ui.gameObject.AddComponent<QRCodeEncodeController>();
            ui.G_BG = Add<Image>("BG", ui.transform).gameObject;
            ui.G_Frame = Add<Image>("Frame", ui.transform).gameObject;
            ui.G_Cover = Add<Image>("Cover", ui.transform).gameObject;
            ui.G_Title = Add<Text>("Title", ui.transform).gameObject;
            ui.G_Describe = Add<Text>("Describe", ui.transform).gameObject;
            ui.G_QR = Add<RawImage>("QR", ui.transform).gameObject;
            ui.G_More = Add<Image>("More", ui.transform).gameObject;
            ui.G_MoreDot = Add<Text>("MoreDot", ui.transform).gameObject;
            main.G_UI[i] = ui.gameObject;
        }

        GameObject pano = new GameObject("Pano");
        // The pano root starts inactive, so its sphere and camera are left out of the screen print
        // until something activates it.
        pano.SetActive(false);
        main.G_Pano = Add<Renderer>("Sphere", pano.transform).gameObject;
        main.T_PanoCamera = Add<Camera>("PanoCamera", pano.transform).transform;

        MqttHelper helper = game.AddComponent<MqttHelper>();
        // The sender gets the helper on the same object directly, so it does not depend on the
        // order in which the two components wake.
        game.AddComponent<MqttSender>().mh = helper;
        game.AddComponent<Info>();
        game.AddComponent<WebServiceManager>();
        game.AddComponent<SMGameEnvironment>();
    }
}
