using TouchScript.InputSources;
using UnityEngine;

/// <summary>
/// TuioInput's remapper: stretches a touch's screen x onto the TUIO visualiser canvas; y stays.
/// </summary>
public class CustomRemap : ICoordinatesRemapper
{
    public Vector2 Remap(Vector2 input)
    {
        return new Vector2(input.x * Main.maxWidth / Screen.width, input.y);
    }
}
