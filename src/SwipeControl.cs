/*
 * Turns mouse press-and-release gestures into a SwipeOutputs value that is set only on the frame
 * of release. A two-state machine records the press position and time, then on release compares
 * the movement with swipeThreshold. That threshold is malibuSwipeThreshold or gearSwipeThreshold,
 * depending on HexControl.instance.malibuActive.
 */
using UnityEngine;

public class SwipeControl : MonoBehaviour
{
	public Texture controlImage;
	private enum State
	{
		Start,
		TapDown
	}
	private State state = State.Start;

	float tapDownTime;

	Vector2 tapDownPosition;
	Vector2 _integratedMousePosition;
	public Vector2 integratedMousePosition {
		get{
			return Input.mousePosition;
		}
		set{
			_integratedMousePosition = value;
		}
	}
	public float gearSwipeThreshold;
	public float malibuSwipeThreshold;
	public float swipeThreshold
	{
		get
		{
			return HexControl.instance.malibuActive? malibuSwipeThreshold : gearSwipeThreshold;
		}
		// Writing this property changes only the gear threshold.
		set
		{
			gearSwipeThreshold = value;
		}
	}
	public float pcSwipeThreshold;
	public float centreTapTimeLimit;

	public enum SwipeOutputs
	{
		None,
		Up,
		Down,
		CentreTap,
		Forward
	}
	public  SwipeOutputs swipeOutput;
	[HideInInspector]
	public float tapLength;

	void Start ()
	{

	}


	void Update ()
	{
		integratedMousePosition += new Vector2( Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		// Cleared every frame, so a gesture is visible for a single frame.
		swipeOutput = SwipeOutputs.None;
		switch (state)
		{
		case State.Start:
			if (Input.GetMouseButtonDown(0))
			{
				state = State.TapDown;
				tapDownTime = Time.time;
				tapLength = 0;
				tapDownPosition = integratedMousePosition;
			}
			break;
		case State.TapDown:
			Vector2 delta = integratedMousePosition - tapDownPosition;
			// X is negated, so Forward means the pointer moved toward smaller screen x.
			delta.x *= -1;

			if (Input.GetMouseButtonUp(0))
			{
				float absY = Mathf.Abs(delta.y);
				float absX = Mathf.Abs(delta.x);

		        // The dominant axis must also exceed the threshold. For example, with a threshold
		        // of 50, a delta of (10, 80) gives Up. A horizontal move with delta.x not above 0
		        // gives None.
		        if (absY > absX && absY > swipeThreshold)
		        {
		        	if (delta.y > 0)
		        	{
		        		swipeOutput = SwipeOutputs.Up;
		        	}
		        	else
		        	{
		        		swipeOutput =  SwipeOutputs.Down;
		        	}
		        }
		        else if (absX > absY && absX > swipeThreshold)
		        {
		        	// horizontal swipe
		        	if (delta.x > 0)
		        	{
		        		swipeOutput = SwipeOutputs.Forward;
		        	}
		    	}
		    	else if (tapLength < centreTapTimeLimit)
		    	{
		    		swipeOutput = SwipeOutputs.CentreTap;
		    	}
		        
			    state = State.Start;
			}
			// This is updated after the release check, so on the release frame the tap test uses
			// the length measured in the previous frame.
			tapLength = Time.time - tapDownTime;
			break;
		}

	}
}
