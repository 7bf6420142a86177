/*
 * Makes a blurred, downsampled copy of a Texture2D on the GPU with the "Hidden/FastBlur" shader.
 * It copies the source into a render texture, then downsamples it with pass 0. Next it runs
 * blurIterations rounds of vertical and horizontal passes, ping-ponging between temporary render
 * textures. It then reads the last one back into a new mipmapped RGBA32 texture. The static
 * downsample is shared by every instance and sets both the output size and the scale of the blur
 * offsets.
 */
using UnityEngine;

 public class BlurTextureGen : MonoBehaviour {

    [Range(0.0f, 2.0f)]
    public static int downsample = 1;
    public enum BlurType {
        StandardGauss = 0,
        SgxGauss = 1,
    }
    public BlurType blurType = BlurType.StandardGauss;

    [Range (0.0f, 10.0f)]
    public float blurSize = 3.0f;
    [Range(1, 4)]
    public int blurIterations = 2;

    public Texture2D GenerateBlurredTexture (Texture2D texRef) {
        Material blurMaterial = new Material(Shader.Find("Hidden/FastBlur"));
        blurMaterial.hideFlags = HideFlags.DontSave;
        
        RenderTexture rtRef = new RenderTexture(texRef.width, texRef.height, 0);
        RenderTexture.active = rtRef;
        
        Graphics.Blit(texRef, rtRef);
        
        // widthMod is 1/2^downsample. With downsample 1 it is 0.5, so blurSize 3 gives offsets of
        // ±1.5.
        float widthMod = 1.0f / (1.0f * (1 << downsample));
        // StandardGauss uses shader passes 1 and 2, and SgxGauss uses passes 3 and 4.
        int pass = (this.blurType == BlurType.StandardGauss) ? 0 : 2;
        blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f));
        
        rtRef.filterMode = FilterMode.Bilinear;
        
        // For a 512x256 source with downsample 1, the output is 256x128.
        int rtW = rtRef.width >> downsample;
        int rtH = rtRef.height >> downsample;

        
        RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0, rtRef.format);
        rt.filterMode = FilterMode.Bilinear;
        
        // Pass 0 writes the downsampled copy into the first temporary.
        Graphics.Blit(rtRef, rt, blurMaterial, 0);

        for (int i = 0; i < blurIterations; i++) {
            float iterationOffs = (i * 1.0f);
            // Each round widens the offset by its index. With blurSize 3 and downsample 1, rounds
            // 0 and 1 use 1.5 and 2.5.
            blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0.0f, 0.0f));                                   

            // vertical blur
			RenderTexture rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, rtRef.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit(rt, rt2, blurMaterial, 1 + pass);
			// The old temporary is released only after it has been read, so one temporary stays
			// live between passes.
			RenderTexture.ReleaseTemporary(rt);
			rt = rt2;

			// horizontal blur
			rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, rtRef.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit(rt, rt2, blurMaterial, 2 + pass);
			RenderTexture.ReleaseTemporary(rt);
			rt = rt2;
		}

        // The result has the downsampled size, not the source size.
        Texture2D blurredTex = new Texture2D(rt.width, rt.height, TextureFormat.RGBA32, true);
        // ReadPixels reads from RenderTexture.active, so the blurred rt is made active first.
        RenderTexture.active = rt;
        blurredTex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, false);
        blurredTex.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        // rtRef was made with new, so it is destroyed rather than returned to the temporary pool.
        Destroy (rtRef);
        Destroy (blurMaterial);
        return blurredTex;
    }
}
