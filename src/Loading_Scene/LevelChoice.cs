using UnityEngine;
using Crucible.Extensions;

// One of the main menu's level choices: a click shows the loading popup and loads the level.
public class LevelChoice : MonoBehaviour {

	public string level;

	void OnMouseUpAsButton(){
		GameObjectExtensions.FindObjectOfType<LoadingPopup>().Show();
		Application.LoadLevel(level);
	}
}
