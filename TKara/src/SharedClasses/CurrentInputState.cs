using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace SharedClasses
{
	public class CurrentInputState
	{
		/// <summary>
		/// The ID associated with this touch. The ID will remain consistent from
		/// frame to frame.
		/// </summary>
		public int TouchID = -1;
		//
		// Summary:
		//     The delta of the movement of the contact, normalized to 1280x768. This is
		//     always zero for a GestureType.Tap.
		public Vector2 Movement;
		//
		// Summary:
		//     The position of the touch. For a drag gesture, this will be updated to the
		//     position location at the moment when the drag was detected.
		public Vector2 Position;
		//
		// Summary:
		//     The state of the touch at the time it was originally detected.
		public TouchLocationState TouchState;
		//
		// Summary:
		//     You can be notified of new touches on a frame-by-frame basis.
		public bool NewTouch;
		//
		// Summary:
		//     You can be notified of released touches on a frame-by-frame basis.
		public bool NewRelease;
		//
		// Summary:
		//     Is the Touch Down?
		public bool TouchDown;
		//
		// Summary:
		//     How long has it been down for?
		public float TouchDownTime;
		/// <summary>
		/// LastDown holds the previous frame's TouchDown, so a new touch is TouchDown &amp;&amp;
		/// !LastDown and a release is the reverse.
		/// </summary>
		public bool LastDown;
	}
}
