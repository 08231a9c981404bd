/*
 * Central scene controller, reached through the static Instance, that sends touch and MQTT
 * requests to the info panels for zones 0 to 5 and to a panorama view. A tile's x position is
 * compared with the divider values in LocalSetting.Default.f_Line to pick a zone. b_Active holds
 * one flag per panel, which blocks reopening until UIManager clears it when its close animation
 * ends. Panorama use runs ShowPano, then PanoRotate while S_State is Pano, then ClosePano. A
 * keyboard debug mode lets an operator drag the divider lines, and each move is saved to the
 * settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TouchScript.InputSources;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so UIManager and MqttHelper can call into the scene's single Main.
    /// </summary>
    public static Main Instance;
    public enum State
    {
        Load,
        Idle,
        LoadPano,
        Pano
    }
    public State S_State;
    /// <summary>
    /// One flag per G_UI panel; a set flag makes OpenUI ignore that zone until UIManager's close
    /// animation clears it.
    /// </summary>
    public bool[] b_Active;
    public int i_UIPos;

    public GameObject G_Touch;
    public GameObject G_Pano;
    public Transform T_PanoCamera;
    public float f_PanoCameraX;
    public float f_PanoCameraY;
    public GameObject[] G_UI;
    public bool b_Re;



    [SerializeField] public Canvas tuioVisualizer;
    public static float maxWidth;


    public GameObject[] G_ChangeLine;
    public bool b_Debug;
    public int i_DebugLine;

    public bool b_Open;

    private void Awake()
    {
        // Awake runs before any Start, so Instance is ready when each UIManager's Start closes its
        // panel and writes b_Active.
        Instance = this;
        maxWidth = tuioVisualizer.pixelRect.width;
        Debug.Log("maxWidth=" + maxWidth);
        TuioInput tp = GameObject.FindObjectOfType<TuioInput>();
        tp.CoordinatesRemapper = new CustomRemap();
        G_Touch.SetActive(LocalSetting.Default.b_TuioShowPoint);
        for (int i = 0; i < G_ChangeLine.Length; i++)
        {
            // f_Line needs at least as many entries as G_ChangeLine; OpenUI reads indices 1 to 10,
            // so it needs eleven.
            G_ChangeLine[i].transform.localPosition = new Vector3(LocalSetting.Default.f_Line[i], 0, 0);
        }

    }
    void Start()
    {
    }

    void Update()
    {
        // Q does two jobs in the same press: it flips time scale between 1 and 5 (any other value
        // goes back to 1), and it drives the divider debug mode below.
        if (Input.GetKeyDown(KeyCode.Q))
        {

            if (Time.timeScale == 1)
                Time.timeScale = 5;
            else
                Time.timeScale = 1;
        }
        // Entering debug mode shows every divider and marks the current one green; the else branch
        // is skipped this frame, so the Q that enters does not also advance.
        if (!b_Debug)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                b_Debug = true;
                for (int i = 0; i < G_ChangeLine.Length; i++)
                {
                    G_ChangeLine[i].SetActive(true);
                    G_ChangeLine[i_DebugLine].GetComponent<Image>().color = Color.green;
                }

            }

        }

        else
        {
            if (Input.GetKey(KeyCode.A))
            {
                // Held A or D moves the current divider 100 units per second, so a 0.5 s hold
                // shifts it by 50; settings are saved on every such frame.
                LocalSetting.Default.f_Line[i_DebugLine] -= Time.deltaTime * 100;
                G_ChangeLine[i_DebugLine].transform.localPosition = new Vector3(LocalSetting.Default.f_Line[i_DebugLine], 0, 0);
                LocalSetting.Default.Save();
            }

            if (Input.GetKey(KeyCode.D))
            {
                LocalSetting.Default.f_Line[i_DebugLine] += Time.deltaTime * 100;
                G_ChangeLine[i_DebugLine].transform.localPosition = new Vector3(LocalSetting.Default.f_Line[i_DebugLine], 0, 0);
                LocalSetting.Default.Save();
            }


            if (Input.GetKeyDown(KeyCode.Q))
            {
                // Q steps to the next divider and turns the old one red; after the last one it
                // hides them all, resets to the first and leaves debug mode.
                if (i_DebugLine + 1 < G_ChangeLine.Length)
                {
                    G_ChangeLine[i_DebugLine].GetComponent<Image>().color = Color.red;
                    i_DebugLine++;
                    G_ChangeLine[i_DebugLine].GetComponent<Image>().color = Color.green;
                }
                else
                {
                    for (int i = 0; i < G_ChangeLine.Length; i++)
                    {
                        G_ChangeLine[i].SetActive(false);
                    }
                    G_ChangeLine[i_DebugLine].GetComponent<Image>().color = Color.red;
                    i_DebugLine = 0;
                    b_Debug = false;


                }
            }
        }
    }

    public void ShowPano(Texture tex)
    {
        // Zeroes both stored angles so PanoRotate starts from the front; the field of view is kept
        // from the last view.
        G_Pano.transform.parent.gameObject.SetActive(true);
        G_Pano.GetComponent<Renderer>().material.mainTexture = tex;
        T_PanoCamera.localEulerAngles = Vector3.zero;
        f_PanoCameraX = 0;
        f_PanoCameraY = 0;
    }

    public void PanoRotate(string command)
    {
        // Commands act only in Pano state. Each direction steps 5 degrees with no clamp, so Up
        // twice gives X of -10. "-1" widens and "1" narrows the field of view by 1, within 50 to
        // 70. Any other string only reapplies the stored angles.
        if (S_State == State.Pano)
        {
            if (command == "Up")
            {
                f_PanoCameraX -= 5;
            }
            if (command == "Down")
            {
                f_PanoCameraX += 5;
            }
            if (command == "Left")
            {
                f_PanoCameraY -= 5;
            }
            if (command == "Right")
            {
                f_PanoCameraY += 5;
            }
            if (command == "-1" && T_PanoCamera.GetComponent<Camera>().fieldOfView < 70)
            {
                T_PanoCamera.GetComponent<Camera>().fieldOfView += 1;
            }
            if (command == "1" && T_PanoCamera.GetComponent<Camera>().fieldOfView > 50)
            {
                T_PanoCamera.GetComponent<Camera>().fieldOfView -= 1;
            }
            T_PanoCamera.localEulerAngles = new Vector3(f_PanoCameraX, f_PanoCameraY, 0);
        }
    }

    public void ClosePano()
    {
        G_Pano.transform.parent.gameObject.SetActive(false);
        S_State = State.Idle;
    }


    public void OpenUI(Transform tile)
    {
        // Local x picks the zone: below f_Line[1] is 0, from f_Line[2] up to f_Line[3] is 1, and
        // so on, with f_Line[10] or above giving 5. An x in a gap, such as between f_Line[1] and
        // f_Line[2], keeps the default 0.
        int zone = 0;
        if (tile.localPosition.x < LocalSetting.Default.f_Line[1])
        {
            zone = 0;
        }
        else if (tile.localPosition.x >= LocalSetting.Default.f_Line[2] && tile.localPosition.x < LocalSetting.Default.f_Line[3])
        {
            zone = 1;
        }
        else if (tile.localPosition.x >= LocalSetting.Default.f_Line[4] && tile.localPosition.x < LocalSetting.Default.f_Line[5])
        {
            zone = 2;
        }
        else if (tile.localPosition.x >= LocalSetting.Default.f_Line[6] && tile.localPosition.x < LocalSetting.Default.f_Line[7])
        {
            zone = 3;
        }
        else if (tile.localPosition.x >= LocalSetting.Default.f_Line[8] && tile.localPosition.x < LocalSetting.Default.f_Line[9])
        {
            zone = 4;
        }
        else if (tile.localPosition.x >= LocalSetting.Default.f_Line[10])
        {
            zone = 5;
        }
        if (!b_Active[zone])
        {
            b_Active[zone] = true;

            // tile.name carries the LI_Info index that Pic writes into its tile's name.
            G_UI[zone].GetComponent<UIManager>().OpenUI(tile.name);
            G_UI[zone].SetActive(true);

        }
    }

    public void OpenAllUI(string CoverUrl)
    {
        if (!b_Open)
        {
            StartCoroutine(WaitOpenAll(CoverUrl));
        }
    }

    /// <summary>
    /// b_Open stays set for about nine seconds, so requests during that time are ignored. The 3 s
    /// waits around CloseAllUI give the panels' one-second close animations time to finish. Every
    /// panel opens on the first LI_Info entry whose cover URL matches. UIManager ignores later
    /// matches because the panels are already shown, and no match opens nothing.
    /// </summary>
    IEnumerator WaitOpenAll(string CoverUrl)
    {
        b_Open = true;
        yield return new WaitForSeconds(3);
        CloseAllUI();
        yield return new WaitForSeconds(3);
        for (int i = 0; i < Info.Instance.LI_Info.Count; i++)
        {
            if (CoverUrl == Info.Instance.LI_Info[i].CoverImgUrl)
            {
                for (int j = 0; j < G_UI.Length; j++)
                {

                    G_UI[j].SetActive(true);
                    b_Active[j] = true;
                    G_UI[j].GetComponent<UIManager>().OpenUI(i + string.Empty);
                }
            }
        }
        yield return new WaitForSeconds(3);
        b_Open = false;
    }

    public void CloseAllUI()
    {
        for (int i = 0; i < G_UI.Length; i++)
        {
            G_UI[i].GetComponent<UIManager>().CloseUI();

        }
    }

    public void Reload()
    {
        // b_Re lets only the first Reload request a scene load.
        if (!b_Re)
        {
            b_Re = true;
            SMGameEnvironment.Instance.SceneManager.LoadScreen("Main");

        }
    }
}
