/*
 * Builds test requests from UI buttons and publishes them through the MqttHelper in mh. ChangeFile
 * sends a File describing media to open, and Ctrl sends a CtrlOrder for panning and playback. Both
 * pick their payload from the pressed GameObject's name and serialize it with JsonUtility, and
 * MqttHelper reads it back into the same nested classes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class MqttSender : MonoBehaviour
{
    public MqttHelper mh;
    private static Dictionary<string, int> lz;
    string VideoPath = @"C:\How\720Video\舊臺中車站\TaichungStation.mov";
    string PicturePath = @"C:\Users\User\Downloads\臺灣府城隍廟\臺灣府城隍廟_";
    int dcount = 1;
    /// <summary>
    /// Only the names Video and Picture fill the File; any other name sends one with empty fields
    /// and type 0.
    /// </summary>
    public void ChangeFile(GameObject g)
    {
        File f = new File();
        if (g.name == "Video")
        {
            f.type = (int)FileType.Video_360;

            f.path = VideoPath;

        }
        if (g.name == "Picture")
        {
            f.type = (int)FileType.Picture;
            f.path = "https://media.example/files/1070823.1_Scan_019.jpg";
            dcount++;
        }
        string json = JsonUtility.ToJson(f);
        mh.Publish("braranor/270/flyput/open", json);
    }

    public void Ctrl(GameObject g)
    {
        CtrlOrder c = new CtrlOrder();
        // Every case sets frame 0, so the receiver's PanoRotate gets "0", which has no effect, and
        // then the direction name. An unknown name sends a default order with NoMove and all flags
        // false.
        switch (g.name)
        {
            case "Play":
                c.dir = Direction.NoMove;
                c.playOrPause = true;
                c.changeSide = false;
                c.frame = 0;
                break;
            case "Flip":
                c.dir = Direction.NoMove;
                c.playOrPause = false;
                c.changeSide = true;
                c.frame = 0;
                break;
            case "Up":
                c.dir = Direction.Up;
                c.playOrPause = false;
                c.changeSide = false;
                c.frame = 0;
                break;
            case "Down":
                c.dir = Direction.Down;
                c.playOrPause = false;
                c.changeSide = false;
                c.frame = 0;
                break;
            case "Left":
                c.dir = Direction.Left;
                c.playOrPause = false;
                c.changeSide = false;
                c.frame = 0;
                break;
            case "Right":
                c.dir = Direction.Right;
                c.playOrPause = false;
                c.changeSide = false;
                c.frame = 0;
                break;
            case "Text":
                c.dir = Direction.NoMove;
                c.playOrPause = false;
                c.changeSide = false;
                c.showInfo = true;
                c.frame = 0;
                break;
        }
        // Like the File type, dir is written as its int value, so FileType and Direction
        // numbering must stay as listed.
        string json = JsonUtility.ToJson(c);
        mh.Publish("braranor/270/flyput/control", json);


    }

    public enum FileType
    {
        PointCloud = 0,
        Video_3D = 1,
        Video_360 = 2,
        Video_VR = 3,
        Picture = 4,
    }
    public enum Direction
    {
        NoMove = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
    }
    /// <summary>
    /// JsonUtility needs public fields and a default constructor on both the sending and the
    /// reading side.
    /// </summary>
    public class File
    {
        public string title;
        public string thumb;
        public int type;
        public string path;
        public string body;
    }
    public class CtrlOrder
    {
        public Direction dir;
        public bool playOrPause;
        public bool changeSide;
        public bool showInfo;
        public int frame;
    }
}
