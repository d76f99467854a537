/*
 * Records a CommandBuffer on a camera that blurs a render texture in place. RenderGlow attaches
 * the buffer at BeforeImageEffectsOpaque and re-records it each time it is called. The buffer
 * copies the texture into a downsampled temporary target, ping-pongs blur passes between two
 * temporaries with a growing _GlowBlurOffset, and copies the result back. Instance points to the
 * most recently awakened renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GlowRenderer : MonoBehaviour
{
    public static GlowRenderer Instance;

    [SerializeField]
    private Shader blurShader;

    private Material blurMaterial;
    private CommandBuffer commandBuffer;

    // Use this for initialization
    void Awake()
    {
        Instance = this;
        // The blur shader is expected to read the global _GlowBlurOffset that the recorded
        // commands set before each pass.
        blurMaterial = new Material(blurShader);

        commandBuffer = new CommandBuffer();
    }

    void OnDestroy()
    {
        commandBuffer.Dispose();
        // Only the current Instance clears the static reference, so destroying an older renderer
        // leaves a newer one registered.
        if (Instance == this)
        {
            Destroy(Instance);
            Instance = null;
        }
    }

    public void RenderGlow(RenderTexture textureToGlow, UnityEngine.Camera cam, int downsampleFactor, int iterations, float blurMinSpread, float blurSpread)
    {
        // Removing before adding keeps the buffer attached to the camera only once, however often
        // RenderGlow is called.
        cam.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, commandBuffer);
        cam.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, commandBuffer);

        RenderTargetIdentifier renderTarget = new RenderTargetIdentifier(textureToGlow);
        RenderTargetIdentifier tmp1 = new RenderTargetIdentifier(Shader.PropertyToID("_GlowBlur1"));
        RenderTargetIdentifier tmp2 = new RenderTargetIdentifier(Shader.PropertyToID("_GlowBlur2"));

        // Clear drops the previous recording; the buffer then runs every frame with the latest
        // commands.
        commandBuffer.Clear();
        commandBuffer.SetRenderTarget(renderTarget);

        // Integer division: a 512x256 texture with factor 4 gives 128x64 temporaries, and a factor
        // of 0 throws.
        int width = textureToGlow.width / downsampleFactor;
        int height = textureToGlow.height / downsampleFactor;

        commandBuffer.GetTemporaryRT(Shader.PropertyToID("_GlowBlur1"), width, height, depthBuffer: 0, filter: FilterMode.Bilinear, format: RenderTextureFormat.ARGB32);
        commandBuffer.GetTemporaryRT(Shader.PropertyToID("_GlowBlur2"), width, height, depthBuffer: 0, filter: FilterMode.Bilinear, format: RenderTextureFormat.ARGB32);


        commandBuffer.Blit(renderTarget, tmp1);

        bool tempTexturing = true;

        for (int i = 0; i < iterations; i++)
        {
            // The offset grows linearly: with a minimum of 0.5 and a spread of 1, the passes use
            // 0.5, 1.5 and 2.5.
            float spreadScale = blurMinSpread + blurSpread * i;

            commandBuffer.SetGlobalFloat("_GlowBlurOffset", spreadScale);

            if (tempTexturing)
                commandBuffer.Blit(tmp1, tmp2, blurMaterial);
            else
                commandBuffer.Blit(tmp2, tmp1, blurMaterial);

            tempTexturing = !tempTexturing;
        }

        // After the loop the flag names the last target written: 0 iterations copy tmp1 back, 1
        // iteration copies tmp2, and 2 iterations copy tmp1.
        commandBuffer.Blit(tempTexturing ? tmp1 : tmp2, renderTarget);
        // Releasing the temporaries at the end of the recording frees them each time the buffer
        // runs.
        commandBuffer.ReleaseTemporaryRT(Shader.PropertyToID("_GlowBlur1"));
        commandBuffer.ReleaseTemporaryRT(Shader.PropertyToID("_GlowBlur2"));
    }
}
