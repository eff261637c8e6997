// Stand-in for the render pipeline's object passes (RenderObjects feature, RenderTransparentPass): plain holders of the pass settings; nothing is drawn.
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class RenderObjects : ScriptableRendererFeature
    {
        public class CustomCameraSettings { }
    }

    /// <summary>Draws the objects of a render queue and layer mask at its pass event, with its own depth state.</summary>
    public class RenderTransparentPass : ScriptableRenderPass
    {
        public string profilerTag { get; }
        public string[] shaderTags { get; }
        public RenderQueueType renderQueueType { get; }
        public int layerMask { get; }
        public RenderObjects.CustomCameraSettings cameraSettings { get; }
        public bool depthWrite { get; private set; } = true;
        public CompareFunction depthCompare { get; private set; } = CompareFunction.LessEqual;

        public RenderTransparentPass(string profilerTag, RenderPassEvent renderPassEvent, string[] shaderTags, RenderQueueType renderQueueType, int layerMask, RenderObjects.CustomCameraSettings cameraSettings)
        {
            this.profilerTag = profilerTag;
            this.renderPassEvent = renderPassEvent;
            this.shaderTags = shaderTags;
            this.renderQueueType = renderQueueType;
            this.layerMask = layerMask;
            this.cameraSettings = cameraSettings;
        }

        public void SetDetphState(bool writeEnabled, CompareFunction function)
        {
            depthWrite = writeEnabled;
            depthCompare = function;
        }
    }
}
