// Stand-in for Unity's UnityEngine.Rendering command buffers: the commands are recorded by name; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer,
        BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque,
        BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha,
        BeforeImageEffects, AfterImageEffects, AfterEverything
    }

    public struct RenderTargetIdentifier
    {
        readonly int nameID;
        readonly RenderTexture texture;

        public RenderTargetIdentifier(int nameID) { this.nameID = nameID; texture = null; }

        public RenderTargetIdentifier(RenderTexture rt) { nameID = 0; texture = rt; }

        public override string ToString() { return texture != null ? texture.name : "#" + nameID; }
    }

    public class CommandBuffer : IDisposable
    {
        readonly List<string> commands = new List<string>();

        // Stand-in: the commands recorded since the last Clear, one line each.
        public IList<string> recorded { get { return commands.AsReadOnly(); } }

        public void Clear() { commands.Clear(); }

        public void Dispose() { commands.Clear(); }

        public void SetRenderTarget(RenderTargetIdentifier rt) { commands.Add("SetRenderTarget " + rt); }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // The depth buffer bits and filter mode are left out of the recorded line, so calls
            // that differ only in those are recorded the same; Unity allocates the temporary
            // texture with them.
            commands.Add("GetTemporaryRT #" + nameID + " " + width + "x" + height + " " + format);
        }

        public void ReleaseTemporaryRT(int nameID) { commands.Add("ReleaseTemporaryRT #" + nameID); }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { commands.Add("Blit " + source + " " + dest); }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
        {
            commands.Add("Blit " + source + " " + dest + " " + (mat != null ? mat.name : "null"));
        }

        public void SetGlobalFloat(string name, float value) { commands.Add("SetGlobalFloat " + name + " " + value); }
    }
}
