// Stand-in for the interpreter host's MonoBehaviour adapter: forwards the engine's Update to script code.
using System;

public class PPMonoBehaviourAdapter : UnityEngine.MonoBehaviour
{
    /// <summary>Called once a frame from the engine's Update.</summary>
    public Action updateAction;

    void Update()
    {
        updateAction?.Invoke();
    }
}
