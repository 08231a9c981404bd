/*
 * Animates one cover tile in an endless loop. After a random start delay it picks a random LI_Info
 * entry and shows its cover and title on a randomly chosen title colour. It then scales and fades
 * in, waits, fades out and starts again. The entry's index becomes the GameObject's name, which
 * Main.OpenUI later passes to a UIManager.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Pic : MonoBehaviour
{
    public Transform T_NormalParent;
    public float f_Speed;
    public Vector3 V_ActivePos;
    public GameObject G_Img;
    public int i_ActivePos;
    public float f_UIIdleTimer;
    public enum State
    {
        Idle,
        Reset
    }
    public State S_State;
    public float f_EndPos;
    public bool b_First;
    public GameObject G_Title;
    public GameObject G_TitleBG;
    public float f_Wait;

    void Start()
    {
        transform.localScale = Vector3.zero;
        GetComponent<CanvasGroup>().alpha = 0;
        // A start delay of 0.1 to 8.1 s staggers the tiles so they do not all cycle together.
        f_Wait = UnityEngine.Random.Range(0.1f, 8.1f);
        StartCoroutine(Wait());

    }
    void Update()
    {
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(f_Wait);

        StartCoroutine(Reset());
    }

    IEnumerator Reset()
    {
        // S_State stops two loops from overlapping; it goes back to Idle just before the chained
        // Reset call so that call passes the check.
        if (S_State != State.Reset)
        {
            S_State = State.Reset;
            transform.localScale = Vector3.zero;
            GetComponent<CanvasGroup>().alpha = 0;
            int index = UnityEngine.Random.Range(0, Info.Instance.LI_Info.Count);
            transform.name = index + string.Empty;
            G_Img.GetComponent<Image>().sprite = Info.Instance.LI_Info[index].Cover;
            G_Title.GetComponent<Text>().text = Info.Instance.LI_Info[index].Title;
            // Index 0 draws the tile behind its siblings.
            transform.SetSiblingIndex(0);
            // Colour strings are RRGGBBAA hex after any 0x or # is removed; for example #FF000080
            // gives red 255, green 0, blue 0, alpha 128. Fewer than eight hex digits makes
            // Substring throw.
            string color = LocalSetting.Default.s_TitleBGColor[UnityEngine.Random.Range(0, LocalSetting.Default.s_TitleBGColor.Length)].Replace("0x", string.Empty);
            color = color.Replace("#", string.Empty);
            byte b_A = byte.Parse(color.Substring(6, 2), NumberStyles.HexNumber);
            byte b_R = byte.Parse(color.Substring(0, 2), NumberStyles.HexNumber);
            byte b_G = byte.Parse(color.Substring(2, 2), NumberStyles.HexNumber);
            byte b_B = byte.Parse(color.Substring(4, 2), NumberStyles.HexNumber);
            G_TitleBG.GetComponent<Image>().color = new Color32(b_R, b_G, b_B, b_A);
            transform.DOScale(Vector3.one * UnityEngine.Random.Range(LocalSetting.Default.f_MinSize, LocalSetting.Default.f_MaxSize), LocalSetting.Default.f_ScaleTime).SetEase(Ease.Linear);
            GetComponent<CanvasGroup>().DOFade(1, LocalSetting.Default.f_FadeInTime).SetEase(Ease.Linear);

            // One cycle lasts f_ScaleTime plus f_WaitTime plus f_FadeOutTime, and the fade-in runs
            // alongside the scale.
            yield return new WaitForSeconds(LocalSetting.Default.f_ScaleTime);
            yield return new WaitForSeconds(LocalSetting.Default.f_WaitTime);
            GetComponent<CanvasGroup>().DOFade(0, LocalSetting.Default.f_FadeOutTime).SetEase(Ease.Linear);

            yield return new WaitForSeconds(LocalSetting.Default.f_FadeOutTime);

            S_State = State.Idle;
            StartCoroutine(Reset());
        }
    }
}
