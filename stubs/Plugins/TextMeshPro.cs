// Stand-in for the TextMesh Pro plug-in (TMPro): text components holding their text; colour and material come from the UI Graphic.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
