// Stand-in for FingerGestures (touch gesture plug-in, a device input that can't be had here):
// the gesture events the game listens to; the host raises them as the touch screen would.
using System;
using UnityEngine;

public static class FingerGestures
{
	public enum SwipeDirection { Right, Left, Up, Down }

	public static event Action<Vector2, Vector2> OnDragBegin;
	public static event Action<Vector2, Vector2> OnDragMove;
	public static event Action<Vector2> OnDragEnd;
	public static event Action<Vector2, Vector2> OnPinchBegin;
	public static event Action<Vector2, Vector2, float> OnPinchMove;
	public static event Action<Vector2, Vector2> OnPinchEnd;
	public static event Action<Vector2, Vector2> OnTwoFingerDragBegin;
	public static event Action<Vector2, Vector2> OnTwoFingerDragMove;
	public static event Action<Vector2> OnTwoFingerDragEnd;
	public static event Action<Vector2, int> OnTap;

	// One finger drags from start to end in the given number of moves.
	public static void Drag(Vector2 start, Vector2 end, int moves)
	{
		if (OnDragBegin != null) OnDragBegin(start, start);
		Vector2 last = start;
		for (int i = 1; i <= moves; i++)
		{
			Vector2 pos = Vector2.Lerp(start, end, (float)i / moves);
			if (OnDragMove != null) OnDragMove(pos, pos - last);
			last = pos;
		}
		if (OnDragEnd != null) OnDragEnd(end);
	}

	// Two fingers move apart (delta > 0) or together (delta < 0).
	public static void Pinch(Vector2 finger1, Vector2 finger2, float delta)
	{
		if (OnPinchBegin != null) OnPinchBegin(finger1, finger2);
		if (OnPinchMove != null) OnPinchMove(finger1, finger2, delta);
		if (OnPinchEnd != null) OnPinchEnd(finger1, finger2);
	}

	public static void TwoFingerDrag(Vector2 start, Vector2 delta)
	{
		if (OnTwoFingerDragBegin != null) OnTwoFingerDragBegin(start, start);
		if (OnTwoFingerDragMove != null) OnTwoFingerDragMove(start + delta, delta);
		if (OnTwoFingerDragEnd != null) OnTwoFingerDragEnd(start + delta);
	}

	public static void Tap(Vector2 position, int tapCount)
	{
		if (OnTap != null) OnTap(position, tapCount);
	}
}
