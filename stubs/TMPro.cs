// Stand-in for TextMesh Pro (TMPro): TextMeshPro (3D text, drawn by its MeshRenderer) and
// TextMeshProUGUI (UI text) with the text and font size the game sets.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text = "";
		public float fontSize = 36;
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : TMP_Text { }

	public class TextMeshProUGUI : TMP_Text { }
}
