// Stand-in for the Oculus native plugin (OVRPlugin): CPU/GPU clock levels the game asks for and
// whether the headset is worn (userPresent, on by default, set by the host).
public static class OVRPlugin
{
	public static int cpuLevel;
	public static int gpuLevel;
	public static bool userPresent = true;
}
