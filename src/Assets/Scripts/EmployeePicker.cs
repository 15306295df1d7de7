using UnityEngine;

public class EmployeePicker : MonoBehaviour
{
    public Color HighlightColor;
    public Shader HighlightShader;

    private Employee[] employees;

    void Awake()
    {
        Highlighter.HighlightShader = this.HighlightShader;
    }

	// Use this for initialization
	void Start ()
    {
        GameObject parent = GameObject.Find("Environment");
        this.employees = parent.GetComponentsInChildren<Employee>();

        foreach (var e in this.employees)
        {
            e.enabled = true;
        }
	}

    // Update is called once per frame
    void Update()
    {

    }

    public void Activate(bool on)
    {
        foreach (var emp in this.employees)
        {
            emp.enabled = true;
        }
    }
}
