using UnityEngine;

public class supersecret : MonoBehaviour {

	public GameObject dope;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Needs a collider on this object and an Animation component on dope that holds a clip named
	/// "supersecret".
	/// </summary>
	void OnMouseUpAsButton(){
		dope.GetComponent<Animation>().Play("supersecret");
	}
}
