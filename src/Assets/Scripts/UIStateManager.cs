/*
 * Saves and restores which child user interfaces are enabled: Push records each one's enabled flag
 * on a stack, Pop reapplies the latest record, and HideAll disables them all. The static calls use
 * the instance set in Start.
 */
using System.Collections.Generic;
using System.Linq;
using Crucible.Collections;
using Crucible.UI;
using UnityEngine;

public class UIStateManager : MonoBehaviour
{
	List<UserInterface> uis;
	Stack<UIState> states;

	void Start()
	{
		uis = GetComponentsInChildren<UserInterface>().ToList();
		states = new Stack<UIState>();
		instance = this;
	}

	public static void HideAll()
	{
		foreach (var ui in instance.uis)
			ui.enabled = false;
	}

	public void PushAll()
	{
		var state = new UIState();
		state.Uis = new List<Pair<UserInterface, bool>>();
		states.Push(state);

		foreach (var ui in uis)
			state.Uis.Add(new Pair<UserInterface, bool>(ui, ui.enabled));
	}

	public void PopAll()
	{
		// Popping with nothing saved does nothing.
		if (states.Count < 1)
			return;

		var state = states.Pop();

		foreach (var pair in state.Uis)
			pair.First.enabled = pair.Second;
	}

	class UIState
	{
		public List<Pair<UserInterface, bool>> Uis;
	}
	
	static UIStateManager instance;

	public static void Push() { instance.PushAll(); }
	public static void Pop() { instance.PopAll(); }
}
