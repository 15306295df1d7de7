/*
 * Pans the camera by mouse drag or keys and tweens its pan and field of view. Update folds drag
 * and axis input into a 2D pan and can clamp it to Bounds. It then places the camera at its start
 * position, raised per game phase, plus the rotated pan. The static Active flag marks a real drag,
 * and clickable objects check it to ignore the release. PanTo and the zoom methods run coroutine
 * tasks that write the same state.
 */
using System.Collections;
using Crucible;
using Crucible.Extensions;
using Crucible.Math;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;

public class CameraControl : MonoBehaviour
{
	public UserInterface ActionBarUI;
	
    public float PanAcceleration = 1;
    public float PanSpeedScale = 5;
    public float MaxPanSpeed = 25;
    public Vector3 PanRotation;
    
    public Transform Camera;

    public ConvexHull2d Bounds;

    public bool AllowDragging = true;
    public bool AllowKeyboardControl = true;
    public bool ConstrainCamera;
    public bool ShowDebug;

    private Vector3 cameraOrigin;
    private bool isDragging;
    private Vector2 pan;
    private Vector2 panRate;
    private Game game;
    /// <summary>
    /// True once a drag has moved past the threshold; it is cleared only when neither this frame
    /// nor the last was a drag, so it still holds for one frame after release.
    /// </summary>
    public static bool Active;
    private UserInterface cursorUI;
    private Widget handCursor;
    public Texture HandCursorTexture;
    public bool ForceActive;

    // Use this for initialization
    void Start()
    {
        this.cameraOrigin = this.Camera.position;
        cursorUI = this.gameObject.AddComponent<UserInterface>();
        cursorUI.Layer = 100;
        handCursor = Widget.CreateInstance<Widget>();
        Image img = Widget.CreateInstance<Image>();
        img.LocalRect = new Rect(-12, -12, 28, 28);
        img.Texture = HandCursorTexture;
        handCursor.AddChild(img);
        cursorUI.Layout.AddRootWidget(handCursor);
        handCursor.Visible = false;

        game = GameObjectExtensions.FindObjectOfType<Game>();
    }

    // Update is called once per frame
    void Update()
    {
		if (ActionBarUI != null && !ActionBarUI.enabled) return;
		
        bool wasDragging = this.isDragging;

        if (!Input.GetMouseButton(0))
        {
            this.isDragging = false;
        }

        handCursor.LocalRect = handCursor.LocalRect
            .WithPosition(UserInterface.GetMousePosition());

        Vector2 input = Vector2.zero;
        
        if (this.isDragging && this.AllowDragging)
        {
            input = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
            // Sums squared mouse deltas over the whole drag; Active is set only past 0.1, so a
            // click with slight movement still counts as a click.
            currentPanAmount += input.sqrMagnitude;
            if (input.sqrMagnitude > 0)
            {
                Screen.showCursor = false;
                handCursor.Visible = true;
            }
        }
        else
        {
            this.currentPanAmount = 0;
            this.handCursor.Visible = false;
            Screen.showCursor = true;

            if (!wasDragging)
                Active = false;
        }

        if (currentPanAmount > 0.1f)
        {
            Active = true;
        }

        // Example: a mouse delta of (2, 0) adds (1.5, 0) to pan; the keys subtract half their axis
        // value, so they move the view the opposite way to a drag.
        this.pan += input * 0.75f;

        if (!Tutorial.Active && this.AllowKeyboardControl)
        {
            this.pan -= new Vector2
                (
                    Input.GetAxis("Horizontal"),
                    Input.GetAxis("Vertical")
                ) / 2;
        }

        if (ConstrainCamera)
        {
            this.pan = Bounds.Constrain(this.pan);
        }

        if (ShowDebug)
        {
            Debug.Log("PAN: " + this.pan);
        }

        // Each phase lifts the camera 1000 units, so phase 2 at zero pan sits 2000 above the
        // origin; pan.y maps to x and pan.x to negative z before both rotations.
        this.Camera.position = this.cameraOrigin + Vector3.up * game.ActivePhase * 1000 +
            Quaternion.Euler(0, -Camera.rotation.eulerAngles.y, 0) *
            Quaternion.Euler(PanRotation) *
            new Vector3(pan.y, 0, -pan.x);

        // A press over a UI widget does not start a drag unless ForceActive is set.
        if (UserInterface.ContainsMouse() && !this.ForceActive)
        {
            return;
        }


        if (Input.GetMouseButtonDown(0))
        {
            this.isDragging = true;
        }
    }


    public void PanTo(float x, float y, float t)
    {
        new Task(DoPan(new Vector2(x, y), t));
    }

    IEnumerator DoPan(Vector2 x1, float t1)
    {
        Vector2 x0 = this.pan;
        float t0 = Time.time;

        while (Time.time - t0 < t1)
        {
            float t = (Time.time - t0) / t1;

            // Cube-root easing: at t = 0.125 the pan is already halfway to the target, so it moves
            // fast and then slows.
            this.pan = x0 + (x1 - x0) * Mathf.Pow(t, 0.33333f);

            yield return null;
        }

        // The loop ends before t reaches 1, so this snaps to the exact target; with t1 of zero the
        // loop never runs and the pan jumps at once.
        this.pan = x1;
    }

    public Vector2 CurrentPan
    {
        get { return this.pan; }
    }

    public void ZoomIn(float duration = 0.5f)
    {
        new Task(TransitionZoom(27.7f, duration));
    }

    public void ZoomIn(float distance, float duration)
    {
        new Task(TransitionZoom(distance, duration));
    }

    public void ZoomOut()
    {
        new Task(TransitionZoom(45f, 0.5f));
    }

    IEnumerator TransitionZoom(float depth, float duration)
    {
        Camera c = this.Camera.GetComponent<Camera>();

        float t0 = Time.time;
        float z0 = c.fov;

        while (Time.time - t0 < duration)
        {
            float t = (Time.time - t0) / duration;
            // Linear blend of field of view: from 60 toward 27.7 over 0.5 s gives 43.85 at 0.25 s.
            float z = ((depth - z0) * t) + z0;

            c.fov = z;

            yield return null;
        }

        c.fov = depth;
    }

    private float currentPanAmount = 0;
}

public class CameraPan : MonoBehaviour
{
    public float X;
    public float Y;
	
	public bool applyTransform;
	
	public void Update()
	{
		if (applyTransform)
		{
			// While applyTransform is set, each frame starts a new 0.1 s pan task toward X, Y.
			Apply(0.1f);	
		}
	}

    public void Apply(float t)
    {
        var c = GameObjectExtensions.FindObjectOfType<CameraControl>();
        c.PanTo(X, Y, t);
    }
}
