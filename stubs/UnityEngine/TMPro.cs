// Stands in for TextMesh Pro's UI text (TMPro.TMP_Text, TextMeshProUGUI).
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
