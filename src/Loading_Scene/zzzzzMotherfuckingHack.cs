/*
 * Start launches a coroutine that only waits through nine frames and then ends.
 */
using System.Collections;
using Crucible;
using UnityEngine;

public class zzzzzMotherfuckingHack : MonoBehaviour
{
	void Start()
	{
		new Task(Go());
	}

	IEnumerator Go()
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
	}

	void Update()
	{
	}
}
