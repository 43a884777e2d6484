/*
 * Places a lens flare at the brightest pixel of this object's main texture, taken as the sun in a
 * 360 image. Start gets or adds a "Lens Flare" child with a flare asset, then GetBrightestPoint
 * scans every pixel and hands the winner's relative coordinate to get3dPosOf2dCoord.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;

public partial class ShowFlareAtSunPosIn360Img : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        GameObject lensFlare = gameObject.aEx_GetOrAddChild("Lens Flare");
        lensFlare.aEx_GetOrAddComponent<LensFlare>().flare = IO.loadAsset<Flare>("Lens Flares/85mm Lens");


        Texture2D tex = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        lensFlare.transform.position = GetBrightestPoint(tex);
    }
    Vector3 GetBrightestPoint(Texture2D tex)
    {
        Color[] pix = tex.GetPixels(0, 0, tex.width, tex.height);
        float gamma = 0.85f;
        float ig = 1f / gamma;

        Color maxC = Color.black;
        Vector2 brightestRelative2dPos = new Vector2(0.5f, 0.5f);
        for (int i = 0; i < pix.Length; i++)
        {
            // Gamma Adjust
       
            pix[i].r = 255f * Mathf.Pow(pix[i].r / 255f, ig);
            pix[i].g = 255f * Mathf.Pow(pix[i].g / 255f, ig);
            pix[i].b = 255f * Mathf.Pow(pix[i].b / 255f, ig);
         

            if (pix[i].grayscale > maxC.grayscale)
            {
                maxC = pix[i];

                // Column is i % width and row is i / width, each divided by the size; e.g. width 4
                // and i=9 give x 0.25 and row 2. Strict > keeps the first of equally bright
                // pixels, and the centre stays if none beats black.
                brightestRelative2dPos = new Vector2((float)(i % tex.width) / ((float)tex.width), (float)(i / tex.width) / ((float)tex.height));
            }
                

        }

        Vector3 brightestSprite3dPos = get3dPosOf2dCoord(brightestRelative2dPos);
        return brightestSprite3dPos;
    }
}
