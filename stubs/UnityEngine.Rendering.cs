// Stand-in for Unity's render pipeline API (Core, Universal, RenderGraph): passes and volumes hold
// state, the pipeline calls the camera callbacks when the frame loop renders each enabled camera, and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
        /// Runs one camera's frame: begin callbacks, the queued passes, end callbacks.
        public static void RenderCamera(Camera cam)
        {
            beginCameraRendering?.Invoke(default, cam);
            var data = cam.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
            data?.scriptableRenderer?.Execute(cam);
            endCameraRendering?.Invoke(default, cam);
        }
    }

    public class CommandBuffer
    {
        public readonly List<string> Log = new();
        public void DrawRenderer(Renderer r, Material m, int submeshIndex, int shaderPass) => Log.Add("draw " + r.name + " " + submeshIndex + " " + shaderPass);
    }
    public class RasterCommandBuffer : CommandBuffer { }

    public static class Blitter
    {
        public static void BlitTexture(RasterCommandBuffer cmd, RenderGraphModule.TextureHandle source, Vector4 scaleBias, Material material, int pass) => cmd.Log.Add("blit " + pass);
    }

    /// <summary>
    /// Only Override clamps here, because value is a plain field and assigning it directly skips
    /// the range check; in Unity, ClampedFloatParameter clamps inside its value property.
    /// </summary>
    public class VolumeParameter<T> { public T value; public bool overrideState; public virtual void Override(T x) { overrideState = true; value = x; } }
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) { this.min = min; this.max = max; this.value = value; this.overrideState = overrideState; }
        public override void Override(float x) => base.Override(Mathf.Clamp(x, min, max));
    }

    public class VolumeComponent : ScriptableObject { public bool active = true; }

    public class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new();
        /// <summary>
        /// The overrides argument is ignored, and a second component of the same type is simply
        /// appended; Unity's VolumeProfile.Add sets every parameter's override flag to that
        /// argument and throws if the type is already present.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        bool global;
        public bool isGlobal { get => global; set => global = value; }
        public float priority;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    using UnityEngine.Rendering.RenderGraphModule;

    public class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public enum RenderPassEvent { BeforeRenderingPostProcessing = 550, AfterRendering = 1000 }
    [Flags] public enum ScriptableRenderPassInput { None = 0, Depth = 1, Normal = 2, Color = 4 }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }
        public bool requiresIntermediateTexture { get; set; }
        internal ScriptableRenderPassInput input;
        public void ConfigureInput(ScriptableRenderPassInput passInput) => input = passInput;
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public class ScriptableRenderer
    {
        readonly List<ScriptableRenderPass> queued = new();
        public void EnqueuePass(ScriptableRenderPass pass) => queued.Add(pass);
        internal void Execute(Camera cam)
        {
            var g = new RenderGraph();
            var frame = new ContextContainer();
            frame.Set(new UniversalCameraData { camera = cam, cameraTargetDescriptor = new RenderTextureDescriptor { width = Screen.width, height = Screen.height } });
            frame.Set(new UniversalResourceData { activeColorTexture = g.Import("color"), cameraDepthTexture = g.Import("depth") });
            foreach (var p in queued) p.RecordRenderGraph(g, frame);
            queued.Clear();
            g.Execute();
        }
    }

    public class UniversalRenderer : ScriptableRenderer
    {
        /// <summary>
        /// The descriptor, clear, filter and wrap settings are ignored, so this only hands out a
        /// fresh numbered handle; URP allocates a transient texture of the described size and
        /// format.
        /// </summary>
        public static TextureHandle CreateRenderGraphTexture(RenderGraph renderGraph, RenderTextureDescriptor desc, string name, bool clear, FilterMode filterMode = FilterMode.Point, TextureWrapMode wrapMode = TextureWrapMode.Clamp)
            => renderGraph.Import(name);
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public ScriptableRenderer scriptableRenderer { get; set; } = new UniversalRenderer();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class UniversalCameraData : ContextItem { public Camera camera; public RenderTextureDescriptor cameraTargetDescriptor; }
    public class UniversalResourceData : ContextItem { public TextureHandle activeColorTexture, cameraDepthTexture; public bool isActiveTargetBackBuffer; }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public enum AccessFlags { None = 0, Read = 1, Write = 2, ReadWrite = 3, Discard = 4, WriteAll = 6 }

    public struct TextureHandle
    {
        internal int id;
        public bool IsValid() => id != 0;
    }

    public abstract class ContextItem { }

    public class ContextContainer
    {
        readonly Dictionary<Type, ContextItem> items = new();
        public T Get<T>() where T : ContextItem, new() => items.TryGetValue(typeof(T), out var i) ? (T)i : (T)(items[typeof(T)] = new T());
        internal void Set<T>(T item) where T : ContextItem => items[typeof(T)] = item;
    }

    public class RasterGraphContext { public RasterCommandBuffer cmd { get; } = new(); }

    public interface IRasterRenderGraphBuilder : IDisposable
    {
        void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read);
        void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write);
        void SetGlobalTextureAfterPass(in TextureHandle input, int propertyId);
        void AllowGlobalStateModification(bool value);
        void AllowPassCulling(bool value);
        void SetRenderFunc<PassData>(Action<PassData, RasterGraphContext> renderFunc) where PassData : class, new();
    }

    /// Records passes and runs their render functions in order when the frame executes.
    public class RenderGraph
    {
        readonly List<Action<RasterGraphContext>> passes = new();
        int next;
        internal TextureHandle Import(string name) => new TextureHandle { id = ++next };
        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            passData = new PassData();
            return new Builder<PassData>(this, passData);
        }
        internal void Execute() { var c = new RasterGraphContext(); foreach (var p in passes) p(c); passes.Clear(); }

        sealed class Builder<D> : IRasterRenderGraphBuilder where D : class, new()
        {
            readonly RenderGraph g; readonly D data;
            public Builder(RenderGraph g, D data) { this.g = g; this.data = data; }
            public void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read) { if (!input.IsValid()) throw new ArgumentException("invalid texture handle"); }
            /// <summary>
            /// Attachments, globals and the culling flag are accepted and dropped, so every
            /// recorded pass runs, whereas Unity's render graph may cull a pass that
            /// AllowPassCulling(false) does not protect.
            /// </summary>
            public void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write) { }
            public void SetGlobalTextureAfterPass(in TextureHandle input, int propertyId) { }
            public void AllowGlobalStateModification(bool value) { }
            public void AllowPassCulling(bool value) { }
            public void SetRenderFunc<P>(Action<P, RasterGraphContext> renderFunc) where P : class, new() => g.passes.Add(c => renderFunc((P)(object)data, c));
            public void Dispose() { }
        }
    }
}
