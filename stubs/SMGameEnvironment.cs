// Stand-in for the scene-transition asset: loads a scene through the Unity stand-in.
using UnityEngine;

public class SMGameEnvironment : MonoBehaviour
{
    public static SMGameEnvironment Instance;
    public SMSceneManager SceneManager = new SMSceneManager();

    void Awake()
    {
        Instance = this;
    }
}

public class SMSceneManager
{
    public void LoadScreen(string screen) => UnityEngine.SceneManagement.SceneManager.LoadScene(screen);
}
