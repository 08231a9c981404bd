/*
 * Drives one info panel that shows an LI_Info entry's cover, title, description and optional QR
 * code. OpenUI and CloseUI start coroutines that play fixed tween sequences; b_Ani blocks
 * overlapping runs and b_Show marks the panel as open. While the panel is shown and no animation
 * plays, Update counts f_IdleTimer down and closes it at zero. Closing ends by clearing this
 * panel's flag in Main.b_Active, found by reading the GameObject's name as an integer.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public GameObject G_BG;
    public GameObject G_Frame;
    public GameObject G_Cover;
    public GameObject G_Title;
    public GameObject G_Describe;
    public GameObject G_QR;
    public GameObject G_More;
    public QRCodeEncodeController encoder;
    public int i_Index;
    public bool b_QR;
    public float f_IdleTimer;
    public GameObject G_MoreDot;

    public bool b_Ani;
    public bool b_Show;

    void Start()
    {
        encoder.onQREncodeFinished += Encoder_onQREncodeFinished;
        // Above 519 the text counts as overflowing, and the title and dot get fixed spots.
        // Otherwise both are placed from the text height; for a height of 300 the title sits at
        // 178.5 and the dot at -157.5.
        if (G_Describe.GetComponent<Text>().preferredHeight > 519)
        {
            G_Title.transform.localPosition = new Vector3(G_Title.transform.localPosition.x, 288, 0);
            G_MoreDot.transform.localPosition = new Vector3(G_MoreDot.transform.localPosition.x, -267, 0);
        }
        else
        {
            G_Title.transform.localPosition = new Vector3(G_Title.transform.localPosition.x, (G_Describe.GetComponent<Text>().preferredHeight + 57) / 2, 0);
            G_MoreDot.transform.localPosition = new Vector3(G_MoreDot.transform.localPosition.x, -(G_Describe.GetComponent<Text>().preferredHeight + 15) / 2, 0);
        }
        // Starts the panel closed; this also clears its Main.b_Active flag, which needs Main's
        // Awake to have run.
        CloseUI();
    }

    /// <summary>
    /// QR encoding reports back through this event, which puts the texture on G_QR.
    /// </summary>
    void Encoder_onQREncodeFinished(Texture2D tex)
    {
        G_QR.GetComponent<RawImage>().texture = tex;
        G_QR.SetActive(true);
    }

    void Update()
    {
        // The timer runs only when no animation plays, so a panel closes f_CloseTime seconds after
        // its open animation ends.
        if (!b_Ani && b_Show)
        {
            if (f_IdleTimer > 0)
            {
                f_IdleTimer -= Time.deltaTime;
            }
            else
            {
                CloseUI();
            }
        }
    }

    public void OpenUI(string index)
    {
        StartCoroutine(OpenAni(index));
    }

    IEnumerator OpenAni(string index)
    {
        // A call while animating or already shown does nothing, so repeated opens keep the first
        // entry.
        if (!b_Ani && !b_Show)
        {
            b_Ani = true;
            b_Show = true;
            // index must be a number: a position in Info.LI_Info.
            i_Index = Convert.ToInt32(index);
            G_Cover.GetComponent<Image>().sprite = Info.Instance.LI_Info[i_Index].Cover;
            G_Title.GetComponent<Text>().text = Info.Instance.LI_Info[i_Index].Title;
            G_Describe.GetComponent<Text>().text = Info.Instance.LI_Info[i_Index].Description;
            // The cover starts offset and slides to (-140, -40) during the last step.
            G_Cover.transform.localPosition = new Vector3(-160, 20, 0);
            if (G_Describe.GetComponent<Text>().preferredHeight > 519)
            {
                G_MoreDot.SetActive(true);
                G_Title.transform.localPosition = new Vector3(G_Title.transform.localPosition.x, 288, 0);
                G_MoreDot.transform.localPosition = new Vector3(G_MoreDot.transform.localPosition.x, -267, 0);
            }
            else
            {
                G_MoreDot.SetActive(false);
                G_Title.transform.localPosition = new Vector3(G_Title.transform.localPosition.x, (G_Describe.GetComponent<Text>().preferredHeight + 57) / 2, 0);
                G_MoreDot.transform.localPosition = new Vector3(G_MoreDot.transform.localPosition.x, -(G_Describe.GetComponent<Text>().preferredHeight + 15) / 2, 0);
            }

            // An empty QRUrl hides both QR and More; otherwise encoding starts and the texture
            // arrives through the callback.
            if (!b_QR)
            {
                if (Info.Instance.LI_Info[i_Index].QRUrl != string.Empty)
                {
                    encoder.Encode(Info.Instance.LI_Info[i_Index].QRUrl);
                    G_QR.SetActive(true);
                    G_More.SetActive(true);
                }
                else
                {
                    G_QR.SetActive(false);
                    G_More.SetActive(false);
                }
            }
            // Open sequence: width 0.5 s, height 0.5 s, frame 0.25 s, contents 1 s, so b_Ani
            // clears after 2.25 s.
            f_IdleTimer = LocalSetting.Default.f_CloseTime;
            transform.DOScaleX(1.2f, 0.5f).SetEase(Ease.Linear);
            G_BG.GetComponent<Image>().DOFade(1, 0.33f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.5f);
            transform.DOScaleY(1.2f, 0.5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.5f);
            G_Frame.GetComponent<Image>().DOFade(1, 0.25f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.25f);
            G_Cover.GetComponent<Image>().DOFade(1, 1).SetEase(Ease.Linear);
            G_Cover.transform.DOLocalMove(new Vector3(-140, -40, 0), 1).SetEase(Ease.Linear);
            G_More.GetComponent<Image>().DOFade(1, 1).SetEase(Ease.Linear);
            G_QR.GetComponent<RawImage>().DOFade(1, 1).SetEase(Ease.Linear);
            G_Title.GetComponent<Text>().DOFade(1, 1).SetEase(Ease.Linear);
            G_Describe.GetComponent<Text>().DOFade(1, 1).SetEase(Ease.Linear);
            G_MoreDot.GetComponent<Text>().DOFade(1, 1).SetEase(Ease.Linear);
            yield return new WaitForSeconds(1);
            b_Ani = false;
        }
    }

    public void CloseUI()
    {
        StartCoroutine(CloseUIAni());
    }
    IEnumerator CloseUIAni()
    {
        // A close requested while any animation plays has no effect; the idle timer closes the
        // panel afterwards.
        if (!b_Ani)
        {
            b_Ani = true;
            G_More.GetComponent<Image>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_Frame.GetComponent<Image>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_QR.GetComponent<RawImage>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_Title.GetComponent<Text>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_Describe.GetComponent<Text>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_Cover.GetComponent<Image>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            G_MoreDot.GetComponent<Text>().DOFade(0, 0.25f).SetEase(Ease.Linear);
            // Contents fade over 0.25 s, then height, background and width shrink in overlapping
            // steps; the panel is flat 1 s after the start.
            yield return new WaitForSeconds(0.25f);
            transform.DOScaleY(0.01f, .5f).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.16f);
            G_BG.GetComponent<Image>().DOFade(0, 1).SetEase(Ease.Linear);
            yield return new WaitForSeconds(0.09f);
            transform.DOScaleX(0f, .5f).SetEase(Ease.Linear);

            yield return new WaitForSeconds(.5f);
            // The GameObject's name must be the zone number Main uses, 0 to 5.
            Main.Instance.b_Active[Convert.ToInt32(transform.name)] = false;
            G_QR.SetActive(false);
            G_More.SetActive(false);
            b_QR = false;
            b_Ani = false;
            b_Show = false;
        }
    }
}
