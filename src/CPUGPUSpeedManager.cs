/*
 * Stores the CPU and GPU clock levels the application asks for and passes them to the Oculus
 * plugin, unless clock speeds are under debug control.
 */
using UnityEngine;

public class CPUGPUSpeedManager : Singleton<CPUGPUSpeedManager> 
{
	private bool debugControlledClockSpeeds = false;
	
	private int applicationCPUSpeed;
	private int applicationGPUSpeed;
	
	private int debugCPUClockSpeed = -1;
	private int debugGPUClockSpeed = -1;
	
	public void SetAppClockLevels(int cpu, int gpu)
	{
		applicationCPUSpeed = cpu;
		applicationGPUSpeed = gpu;
		
		// When debug control is on, the requested levels are still recorded but left unapplied.
		if (false == debugControlledClockSpeeds)
		{
			SetClockLevels(cpu, gpu);
		}
	}
	
	private void SetClockLevels(int cpu, int gpu)
	{
		OVRPlugin.cpuLevel = cpu;
		OVRPlugin.gpuLevel = gpu;
	}
	
	public void Update()
	{
	}
}
