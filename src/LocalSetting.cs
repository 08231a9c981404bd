using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The table's settings, read once from LocalSetting.json beside the program; Save writes the current
/// values back.
/// </summary>
public class LocalSetting
{
    static readonly string s_File = Path.Combine(AppContext.BaseDirectory, "LocalSetting.json");
    public static LocalSetting Default = JsonUtility.FromJson<LocalSetting>(File.ReadAllText(s_File));

    public bool b_TuioShowPoint;
    /// <summary>
    /// Twelve zone lines in visualiser canvas pixels: zone a spans f_Line[2a] to f_Line[2a+1].
    /// </summary>
    public float[] f_Line;
    public string s_MQTTPath;
    public string s_WebServicePath;
    /// <summary>
    /// Title background colours as RRGGBBAA hex, with an optional "0x" or "#" prefix.
    /// </summary>
    public string[] s_TitleBGColor;
    public float f_MinSize;
    public float f_MaxSize;
    public float f_ScaleTime;
    public float f_FadeInTime;
    public float f_WaitTime;
    public float f_FadeOutTime;
    public float f_CloseTime;

    public void Save()
    {
        File.WriteAllText(s_File, JsonUtility.ToJson(this));
    }
}
