/*
 * Flags low-memory devices on awake in a static field other code reads, and maps a camera's aspect
 * ratio to one of three buckets. CheckIfDeviceIsChromebook has an empty body, so nothing here sets
 * isChromebook and it stays false.
 */
using System;
using PelvaNix.Utilities;
using UnityEngine;

public class DeviceManager : SingletonComponent<DeviceManager>
{
    public enum AspectRatio
    {
        FourThree,
        SixteenTen,
        SixteenNine
    }
	public static bool isLowMemoryDevice;
	public static bool isChromebook;

    protected override void AwakeInit()
    {
        CheckIfDeviceIsLowMemory();
        CheckIfDeviceIsChromebook();
    }

    private void CheckIfDeviceIsLowMemory()
	{
		// systemMemorySize is in megabytes, so devices under 750 MB are flagged; the flag is only
		// ever set to true, never cleared.
		if (SystemInfo.systemMemorySize < 750)
		{
			isLowMemoryDevice = true;
		}
	}
    
    private void CheckIfDeviceIsChromebook()
    {
    }

    private void LogStats()
	{
		Debug.Log("============== DEVICE INFO =================");
		Debug.Log("Model : " + SystemInfo.deviceModel);
		Debug.Log("Memory : " + SystemInfo.systemMemorySize);
		Debug.Log("Processor Count: " + SystemInfo.processorCount);
		Debug.Log("GPU Memory: " + SystemInfo.graphicsMemorySize);
		Debug.Log("Max Texture Support: " + SystemInfo.maxTextureSize);
		Debug.Log("============== DEVICE INFO =================");
	}		

    public AspectRatio GetAspectRatio()
    {
        // Checks run widest first: an aspect of 1.7 fails 16/9 (about 1.778) but passes 16/10
        // (1.6), giving SixteenTen; anything below 1.6, such as 4/3, falls to FourThree.
        if(Camera.main.aspect >= 16f / 9f) { return AspectRatio.SixteenNine; }
        if(Camera.main.aspect >= 16f / 10f) { return AspectRatio.SixteenTen;}
        return AspectRatio.FourThree;
	}

    public AspectRatio GetAspectRatio(Camera camera)
	{
		if (camera.aspect >= 16f / 9f) { return AspectRatio.SixteenNine; }
		if (camera.aspect >= 16f / 10f) { return AspectRatio.SixteenTen; }
        return AspectRatio.FourThree;
    }
}
