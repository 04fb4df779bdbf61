/**
 * Stand-in for the FingerGestures gesture types that Controller's handlers take: plain records
 * that the host fills in and sends as messages. Not FingerGestures: no gesture is recognised here.
 */
using UnityEngine;

public enum ContinuousGesturePhase {
	Started, Updated, Ended
}

public class Finger {
	public int Index;
}

public class TapGesture {
	public GameObject Selection;
}

public class DragGesture {
	public ContinuousGesturePhase Phase;
	public Finger[] Fingers;
	public Vector2 DeltaMove;
}

public class PinchGesture {
	public ContinuousGesturePhase Phase;
	public float Delta;
}
