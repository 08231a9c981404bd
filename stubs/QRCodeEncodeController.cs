// Replacement for the QR encoder asset: encodes with ZXing.Net into a Texture2D of black and white
// modules and raises onQREncodeFinished.
using System;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class QRCodeEncodeController : MonoBehaviour
{
    public event Action<Texture2D> onQREncodeFinished;

    public void Encode(string text)
    {
        ZXing.Common.BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 0, 0);
        Color32[] pixels = new Color32[matrix.Width * matrix.Height];
        for (int y = 0; y < matrix.Height; y++)
            for (int x = 0; x < matrix.Width; x++)
                pixels[y * matrix.Width + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
        Texture2D texture = new Texture2D(matrix.Width, matrix.Height);
        texture.SetPixels32(pixels);
        onQREncodeFinished?.Invoke(texture);
    }
}
