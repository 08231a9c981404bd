using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the content entries the tiles and panels show, and downloads the pano picture.
/// </summary>
public class Info : MonoBehaviour
{
    public static Info Instance;
    public List<Entry> LI_Info = new List<Entry>();

    public class Entry
    {
        public string Title;
        public string Description;
        public string QRUrl;
        public string CoverImgUrl;
        public Sprite Cover;
    }

    void Awake()
    {
        Instance = this;
    }

    public void DownLoadPano(string path)
    {
        StartCoroutine(LoadPano(path));
    }

    /// <summary>
    /// The state is LoadPano while the picture downloads; a failed download is logged and the state
    /// goes back to what it was.
    /// </summary>
    IEnumerator LoadPano(string path)
    {
        Main.State before = Main.Instance.S_State;
        Main.Instance.S_State = Main.State.LoadPano;
        WWW www = new WWW(path);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Main.Instance.ShowPano(www.texture);
            Main.Instance.S_State = Main.State.Pano;
        }
        else
        {
            Debug.Log("Pano download failed: " + path + " " + www.error);
            Main.Instance.S_State = before;
        }
    }
}
