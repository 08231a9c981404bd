using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Downloads the content list from the web service into Info.LI_Info, then each entry's cover.
/// </summary>
public class WebServiceManager : MonoBehaviour
{
    public static WebServiceManager Instance;
    /// <summary>
    /// Sample data in the web service's shape; MqttHelper's T key publishes its first item.
    /// </summary>
    public string fake = "[{\"title\":\"Old Railway Station\",\"qr_url\":\"http://localhost:8080/more/station\",\"cover_url\":\"http://localhost:8080/cover0.png\"}]";

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        StartCoroutine(Load());
    }

    /// <summary>
    /// The list is in Info as soon as it is parsed, since the tiles read it from 0.1 s on; the covers
    /// follow.
    /// </summary>
    IEnumerator Load()
    {
        WWW www = new WWW(LocalSetting.Default.s_WebServicePath);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Content download failed: " + www.error);
            yield break;
        }
        JsonData list = JsonMapper.ToObject(www.text);
        for (int i = 0; i < list.Count; i++)
        {
            Info.Entry entry = new Info.Entry();
            entry.Title = (string)list[i]["title"];
            entry.Description = (string)list[i]["description"];
            // UIManager compares QRUrl with string.Empty, so a missing qr_url becomes empty.
            entry.QRUrl = list[i].ContainsKey("qr_url") && list[i]["qr_url"] != null ? (string)list[i]["qr_url"] : string.Empty;
            entry.CoverImgUrl = (string)list[i]["cover_url"];
            Info.Instance.LI_Info.Add(entry);
            StartCoroutine(LoadCover(entry));
        }
        Main.Instance.S_State = Main.State.Idle;
    }

    IEnumerator LoadCover(Info.Entry entry)
    {
        WWW www = new WWW(entry.CoverImgUrl);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D cover = www.texture;
            entry.Cover = Sprite.Create(cover, new Rect(0, 0, cover.width, cover.height), new Vector2(0.5f, 0.5f));
        }
        else
        {
            Debug.Log("Cover download failed: " + entry.CoverImgUrl + " " + www.error);
        }
    }
}
