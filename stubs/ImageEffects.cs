// Stand-in for Unity's standard-assets image effects (UnityStandardAssets.ImageEffects): the
// Bloom camera effect, a component the intro holds (no renderer here to bloom).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : MonoBehaviour { }
}
