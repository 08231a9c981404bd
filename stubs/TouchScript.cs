// Stand-in for TouchScript's TUIO input: the host hands it a TUIO cursor, it turns that into screen
// pixels, applies the remapper and passes the point on to the scene's tap wiring.
using System;
using UnityEngine;

namespace TouchScript.InputSources
{
    public interface ICoordinatesRemapper
    {
        Vector2 Remap(Vector2 input);
    }

    public class TuioInput : MonoBehaviour
    {
        public ICoordinatesRemapper CoordinatesRemapper;
        public event Action<Vector2> Touched;

        /// <summary>A TUIO cursor at x, y in 0..1, y down.</summary>
        public void AddCursor(float x, float y)
        {
            Vector2 point = new Vector2(x * Screen.width, (1 - y) * Screen.height);
            if (CoordinatesRemapper != null)
                point = CoordinatesRemapper.Remap(point);
            Touched?.Invoke(point);
        }
    }
}
