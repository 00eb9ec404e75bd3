/*
 * Fills a texture with thresholded Perlin noise, purely black or white, on every frame and shows
 * it on this object's material. The texture and pixel buffer are created once in Start at pixWidth
 * by pixHeight, and xOrg, yOrg and scale choose which window of the noise field is sampled.
 */
using UnityEngine;

public class PerlinNoiseTest : MonoBehaviour
{
    public int pixWidth;
    public int pixHeight;
    public float xOrg;
    public float yOrg;
    public float scale = 1.0F;
    public float threshold = 0.5F;

    Texture2D noiseTex;
    Color[] pix;
    Renderer rend;

    void Start()
    {
        rend = GetComponent<Renderer>();

        noiseTex = new Texture2D(pixWidth, pixHeight);
        pix = new Color[noiseTex.width * noiseTex.height];
        rend.material.mainTexture = noiseTex;
    }

    void CalcNoise()
    {
        // For each pixel in the texture...
        float y = 0.0F;
        while (y < noiseTex.height)
        {
            float x = 0.0F;
            while (x < noiseTex.width)
            {
                // The sample coordinates span scale units across the texture. With scale 1 and
                // width 256, pixel x = 128 samples at xOrg + 0.5.
                float xCoord = xOrg + x / noiseTex.width * scale;
                float yCoord = yOrg + y / noiseTex.height * scale;
                float sample = Mathf.PerlinNoise(xCoord, yCoord);
                // Samples above the threshold become white and all others black.
                sample = sample > threshold ? 1 : 0;
                // Pixels are stored row by row, so pixel (x, y) sits at y * width + x.
                pix[(int)y * noiseTex.width + (int)x] = new Color(sample, sample, sample);
                x++;
            }
            y++;
        }

        // Copy the pixel data to the texture and load it into the GPU.
        noiseTex.SetPixels(pix);
        noiseTex.Apply();
    }

    void Update()
    {
        CalcNoise();
    }
}
