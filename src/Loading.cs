/*
 * Hides rectDerp on awake and shows it again in Start only on low-memory devices whose system
 * language is English.
 */
using System. Collections;
using System. Collections.Generic;
using UnityEngine;

public class Loading : MonoBehaviour
{

	public UIProgressBar progressBar;
	public RectTransform rectDerp;

	void Awake()
	{
		rectDerp.localScale = Vector3.zero;
	}

	// Use this for initialization
	void Start()
	{
		if (DeviceManager.isLowMemoryDevice)
		{
			if(Application.systemLanguage.ToString().Equals("English"))
			{
				rectDerp.localScale = Vector3.one;
			}
		 }
	}

	void OnDestroy()
	{
		
	}
}
