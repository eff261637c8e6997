// Stand-in for the Cinemachine plug-in (Cinemachine): virtual cameras and the brain as plain components holding their values.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        /// <summary>The live camera is the one with the highest priority.</summary>
        public int Priority = 10;
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };
    }

    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, Linear }
        public Style m_Style;
        public float m_Time;
        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
    }
}
