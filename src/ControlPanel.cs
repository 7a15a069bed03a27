/*
 * Inspector-wired holder for icon objects, count labels and the HexControl reference.
 */
using UnityEngine;

using UnityEngine.UI;

public class ControlPanel : MonoBehaviour
{
	public GameObject[] icons;
	public Text[] countLabels;

	public HexControl hexControl;

}
