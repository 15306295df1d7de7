/*
 * Collects every Employee under "Environment" at start and enables them, and sets the shared
 * highlight shader in Awake; Activate sets each employee's highlight colour and on state.
 */
using UnityEngine;

public class EmployeePicker : MonoBehaviour
{
    public Color HighlightColor;
    public Shader HighlightShader;

    private Employee[] employees;
    private Game game;

    void Awake()
    {
        // Setting the static shader in Awake puts it in place before Start methods run.
        Highlighter.HighlightShader = this.HighlightShader;
    }

	// Use this for initialization
	void Start ()
    {
        GameObject parent = GameObject.Find("Environment");
        this.employees = parent.GetComponentsInChildren<Employee>();
        this.game = (Game)FindObjectOfType(typeof(Game));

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
            var hl = emp.GetComponent<Highlighter>();
            hl.HighlightColor = game.Config.EmployeeHighlightColor;
            hl.On = on;
            emp.enabled = true;
        }
    }
}
