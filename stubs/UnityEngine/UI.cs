// Stand-in for Unity's UI graphics (Graphic, Text, Image): state only, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;
		public Color color = Color.white;
		[SerializeField] Material m_Material;

		public virtual Material material
		{
			get
			{
				if (m_Material != null)
					return m_Material;
				if (s_DefaultMaterial == null)
					s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
				return s_DefaultMaterial;
			}
			set { m_Material = value; }
		}
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}
}
