/*
 * Drains the shared static queue every frame in Update, running each action in order so other code
 * can defer work here.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DoOnMainThread : MonoBehaviour
{
	public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();

	// Update is called once per frame
	public virtual void Update()
	{
		while (ExecuteOnMainThread.Count > 0)
		{
			ExecuteOnMainThread.Dequeue().Invoke();
		}
	}
}
