// Stand-in for the Oculus platform menu (OVRPlatformMenu2): ShowConfirmQuitMenu hands off to the
// system's quit dialog; here it logs and raises the stand-in-only ConfirmQuitShown flag.
using UnityEngine;

public class OVRPlatformMenu2 : MonoBehaviour
{
	public static bool ConfirmQuitShown;

	public void ShowConfirmQuitMenu()
	{
		ConfirmQuitShown = true;
		Debug.Log("Confirm quit menu shown");
	}
}
