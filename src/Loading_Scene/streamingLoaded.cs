/*
 * Each frame scales the loading bar by the level's stream progress and shades it from red toward
 * green: at 0.5 progress the colour is (0.5, 0.5, 0).
 */
using UnityEngine;

public class streamingLoaded : MonoBehaviour {
	
	public string level;
	public GameObject loadingBar;

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		loadingBar.transform.localScale = new Vector3(0.975f * Application.GetStreamProgressForLevel(level), 16.66667f, 1);
    float remaining = 1.0f - Application.GetStreamProgressForLevel(level);
    float progress = Application.GetStreamProgressForLevel(level);
    loadingBar.GetComponentInChildren<MeshRenderer> ().renderer.material.color = new Color (remaining, progress, 0, 1);
	}
}
