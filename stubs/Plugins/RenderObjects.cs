// Stand-in for the render pipeline's "render objects" pass (UnityEngine.Experimental.Rendering.Universal): holds its settings; no renderer runs it.
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class RenderObjects : ScriptableRendererFeature
    {
        public class CustomCameraSettings
        {
            public bool overrideCamera;
            public float cameraFieldOfView = 60f;
        }
    }

    public class RenderTransparentPass : ScriptableRenderPass
    {
        public string profilerTag;
        public RenderQueueType renderQueueType;
        public int layerMask;
        public bool writeDepth;
        public CompareFunction depthCompare = CompareFunction.LessEqual;

        public RenderTransparentPass(string profilerTag, RenderPassEvent renderPassEvent, string[] shaderTags, RenderQueueType renderQueueType, int layerMask, RenderObjects.CustomCameraSettings cameraSettings)
        {
            this.profilerTag = profilerTag;
            this.renderPassEvent = renderPassEvent;
            this.renderQueueType = renderQueueType;
            this.layerMask = layerMask;
        }

        public void SetDetphState(bool writeEnabled, CompareFunction function)
        {
            writeDepth = writeEnabled;
            depthCompare = function;
        }
    }
}
