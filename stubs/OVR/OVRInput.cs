// Stand-in for the Oculus controller input (OVRInput): the headset touchpad is the active
// controller unless the host picks a tracked remote; mouse button 0 is the touchpad press, or
// the remote's trigger; the remote's orientation is set by the host (stand-in-only statics).
using UnityEngine;

public static class OVRInput
{
	public enum Controller { None, Touchpad, LTrackedRemote, RTrackedRemote, RTouch, Active }
	public enum Button { PrimaryIndexTrigger, PrimaryTouchpad }

	public static Quaternion LocalControllerRotation = Quaternion.identity;
	static Controller activeController = Controller.Touchpad;

	public static void SetActiveController(Controller controller) { activeController = controller; }
	public static Controller GetActiveController() { return activeController; }

	static bool IsRemote(Controller c) { return c == Controller.LTrackedRemote || c == Controller.RTrackedRemote; }

	static bool OnMouse(Button button, Controller controller)
	{
		if (controller == Controller.Active) controller = activeController;
		if (button == Button.PrimaryIndexTrigger) return IsRemote(controller);
		return controller == Controller.Touchpad;
	}

	public static bool Get(Button button, Controller controller) { return OnMouse(button, controller) && Input.GetMouseButton(0); }
	public static bool GetDown(Button button, Controller controller) { return OnMouse(button, controller) && Input.GetMouseButtonDown(0); }
	public static bool GetUp(Button button, Controller controller) { return OnMouse(button, controller) && Input.GetMouseButtonUp(0); }

	public static Quaternion GetLocalControllerRotation(Controller controller)
	{
		if (controller == Controller.Active) controller = activeController;
		return IsRemote(controller) ? LocalControllerRotation : Quaternion.identity;
	}
}
