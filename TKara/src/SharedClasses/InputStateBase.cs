/*
 * Turns raw touch-panel, gesture and gamepad polling into per-frame flags such as taps, clicks,
 * holds, flicks, scrolls and button or stick edges. Update must run once per frame before any
 * query. It first shifts each gamepad state into the "last" array and reads fresh ones. It then
 * drains the gesture queue and, on touch screens, maps touches into fixed slots. Last, it runs
 * click, hold and flick detection on the default slot. Every mouse-named query reads that default
 * slot, and every button or stick query compares the current and last pad arrays.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace SharedClasses
{
	public abstract class InputStateBase
	{
		public enum ActionSetName {
			MenuControls,
			InGameControls,
			/// <summary>
			/// Last member, so its value (2) equals the number of sets before it.
			/// </summary>
			length
		}

		public enum ThumbDir {
			left,
			right,
			up,
			down
		}

		// touch input data
		Vector2 MouseDownPosition;
		/// <summary>
		/// Seconds the default slot has been down since its latest new touch; it is added to at the
		/// end of each Update while the slot is down.
		/// </summary>
		float MouseDownTime;
		/// <summary>
		/// Seconds since any touch slot was last down: it grows every Update and is zeroed whenever
		/// a slot is down.
		/// </summary>
		public float LastMouseDownTime;
		/// <summary>
		/// Slot index used by every mouse-named query; it moves to whichever slot most recently got
		/// a new touch.
		/// </summary>
		int					defaultTouchIndex;
		/// <summary>
		/// Static, so all instances share one slot array, and each constructor replaces it.
		/// </summary>
		public static CurrentInputState[]	TouchStates;

		public static int MaxTouchInputs = 3;
		public static int MaxInputs = 1;

		/// <summary>
		/// Pixel distance a press may drift and still count as a click or hold; Update recomputes
		/// it every frame from DPIScale.
		/// </summary>
		public float MaxTapJitterTolerance{ get{ return maxTapJitterTolerance; } }
		float maxTapJitterTolerance;

		public bool NewTap;
		public bool NewDoubleTap;
		public Vector2 TapPosition;
		public bool NewHold;
		public Vector2 HoldPosition;
		bool IsHolding;
		public bool NewFlick;
		public Vector2 FlickAmount;
		public bool NewClick;
		public Vector2 ClickPosition;
		public bool NewScroll;
		public Vector2 ScrollAmount;

		/// <summary>
		/// A stick axis must cross ±0.3 to count as a new directional press.
		/// </summary>
		float thumbStickSensetivity = 0.3f;

		public readonly List<GestureSample> Gestures = new List<GestureSample>();

		public TouchCollection CurrentTouchStates;
		public readonly GamePadState[] CurrentGamePadStates;
		public readonly GamePadState[] LastGamePadStates;

		public readonly bool[] GamePadWasConnected;

		public InputStateBase() : this(MaxTouchInputs, MaxInputs){}

		/// <summary>
		/// Overwrites the static limits, so later instances built with the parameterless
		/// constructor inherit these sizes rather than 3 and 1.
		/// </summary>
		public InputStateBase( int maxTouchInputs, int maxGamepadInputs)
		{
			MaxTouchInputs = maxTouchInputs;
			MaxInputs = maxGamepadInputs;

			GameSettings.Global.useMouse = false;
			GameSettings.Global.useGamePad = false;
			GameSettings.Global.useSteamController = false;

			defaultTouchIndex = 0;
			TouchStates = new CurrentInputState[MaxTouchInputs];
			for (int i = 0; i < MaxTouchInputs; i++) {
				TouchStates[i] = new CurrentInputState();
			}
			NewTap = false;
			NewDoubleTap = false;
			NewHold = false;
			IsHolding = false;
			NewFlick = false;
			NewClick = false;

			CurrentGamePadStates = new GamePadState[MaxInputs];
			LastGamePadStates = new GamePadState[MaxInputs];
		}

		public virtual void Update(float elapsedTime)
		{
			LastMouseDownTime += elapsedTime;

			// Read the current state of each attached gamepad.
			for (int i = 0; i < MaxInputs; i++) {

				// Copying before reading keeps exactly one frame between the last and current
				// states, which the edge queries depend on.
				LastGamePadStates [i] = CurrentGamePadStates [i];
				CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

			}

			// All one-frame flags are cleared here, so a consumer only sees them during the frame
			// they occurred.
			NewFlick = false;
			NewHold = false;
			NewTap = false;
			NewDoubleTap = false;
			NewScroll = false;
			NewClick = false;

			CurrentTouchStates = TouchPanel.GetState();
			Gestures.Clear ();
			if (TouchPanel.EnabledGestures != GestureType.None) {
				while (TouchPanel.IsGestureAvailable) {
					GestureSample temp = TouchPanel.ReadGesture ();
					Gestures.Add (temp);
					switch (temp.GestureType) {
					case GestureType.Flick:
						// The delta is negated and scaled by frame time, so the amount points
						// opposite to the finger and shrinks with shorter frames.
						FlickAmount = -temp.Delta * elapsedTime;
						NewFlick = true;
						break;
					case GestureType.Tap:
						NewTap = true;
						ClickPosition = temp.Position;
						TapPosition = ClickPosition;
						break;
					case GestureType.DoubleTap:
						NewDoubleTap = true;
						TapPosition = temp.Position;
						break;
					case GestureType.Hold:
						NewHold = true;
						HoldPosition = temp.Position;
						break;
					}
				}
			}

			if (GameSettings.Global.useTouchScreen) {
				GameSettings.Global.useMouse = false;
				// One optional location per slot, so a slot left empty after matching counts as
				// lifted.
				TouchLocation?[] tmpLocations = new TouchLocation?[MaxTouchInputs];

				// read current state
				foreach (TouchLocation location in CurrentTouchStates) {
					bool wasFound = false;
					for (int i = 0; i < MaxTouchInputs; i++) {
						if (location.Id == TouchStates [i].TouchID) {
							tmpLocations [i] = location;
							wasFound = true;
							break;
						}
					}
					// A touch whose Id matches no slot takes the first slot whose TouchID is -1.
					// If every slot is taken, the touch is ignored this frame.
					if (!wasFound) {
						//Find old state of this tocuh location
						TouchLocation prevLocation;
						if (!location.TryGetPreviousLocation (out prevLocation))
							prevLocation = location;

						//Find blank spot 
						for (int i = 0; i < MaxTouchInputs; i++) {
							if (TouchStates [i].TouchID == -1) {
								// The previous location is used when available, so the slot starts
								// from where the touch was before this frame.
								tmpLocations [i] = prevLocation;
								break;
							}
						}
					}
				}

				// Update touch states
				for (int i = 0; i < MaxTouchInputs; i++) {
					
					//remember last state
					bool prevTouchDown = TouchStates [i].TouchDown;

					// Per-frame flags are cleared before the new location is applied;
					// prevTouchDown keeps the only memory of the last frame.
					TouchStates[i].Movement = Vector2.Zero;
					TouchStates [i].NewTouch = false;
					TouchStates [i].NewRelease = false;
					TouchStates [i].TouchDown = false;
					TouchStates [i].LastDown = false;

					if (tmpLocations [i].HasValue) {

						//is it down
						if (tmpLocations [i].Value.State == TouchLocationState.Pressed || tmpLocations [i].Value.State == TouchLocationState.Moved) {

							TouchStates [i].TouchDown = true;
							TouchStates [i].TouchDownTime += elapsedTime;
						}


						//triggers/movement
						if (TouchStates [i].TouchDown) {
							//reset for mouse Fallback
							LastMouseDownTime = 0.0f;

							//movement
							if (tmpLocations [i].Value.State == TouchLocationState.Moved) {
								// Old minus new position, so a finger moving right by 10 px gives
								// Movement.X = -10.
								TouchStates [i].Movement = TouchStates [i].Position - tmpLocations [i].Value.Position;
							}


							// LastDown mirrors the previous frame, so NewTouch fires only on the
							// first down frame and also zeroes the slot's held time.
							if (prevTouchDown) {
								TouchStates [i].LastDown = true;
							}
							//trigger stuff
							if (!TouchStates [i].LastDown && TouchStates [i].TouchDown) {
								TouchStates [i].NewTouch = true;
								TouchStates [i].TouchDownTime = 0.0f;
							}

						} else {
							if (prevTouchDown) {
								TouchStates [i].NewRelease = true;
							}
						}


						// The newest press always becomes the default, so mouse queries follow the
						// latest finger.
						if (TouchStates [i].NewTouch) {
							defaultTouchIndex =  i;
						}

						//misc
						TouchStates [i].Position = tmpLocations [i].Value.Position;
						TouchStates [i].TouchState = tmpLocations [i].Value.State;
						TouchStates [i].TouchID = tmpLocations [i].Value.Id;
					} else {
						// The touch disappeared from the panel: release it if it was down and free
						// the slot by setting its ID to -1.
						if (TouchStates [i].TouchID != -1) {
							if (TouchStates [i].TouchState == TouchLocationState.Pressed || TouchStates [i].TouchState == TouchLocationState.Moved) {
								TouchStates [i].NewRelease = true;
							}
							TouchStates [i].TouchState = TouchLocationState.Released;
							TouchStates [i].TouchID = -1;
						}
					}
				}
			} 
			// Runs for touch and non-touch modes. When useTouchScreen is false the slots are not
			// refreshed above, so this reads whatever they already hold.
			if (defaultTouchIndex >= 0) {
				// update clicking on both
				
				float sameFingerBuffer = 1.024f;
				// For example, a DPIScale of 2 gives 70 px on a touch screen and 40 px otherwise.
				maxTapJitterTolerance = 35.0f * GameSettings.Global.DPIScale;
				if (!GameSettings.Global.useTouchScreen) {
					maxTapJitterTolerance = 20.0f * GameSettings.Global.DPIScale;
				}

				// A new press records its start point and time and arms IsHolding, which later
				// steps either cancel or turn into a click or hold.
				if (TouchStates [defaultTouchIndex].NewTouch) {
					MouseDownPosition = TouchStates [defaultTouchIndex].Position;
					MouseDownTime = 0.0f;
					ClickPosition = MouseDownPosition;

					IsHolding = true;

				} else if (TouchStates [defaultTouchIndex].NewRelease) {

					if (!NewClick) {
						//make sure finger hasn't moved too far since down
						if (Vector2.Distance (MouseDownPosition, TouchStates [defaultTouchIndex].Position) < maxTapJitterTolerance) {
							//movement ok
							NewClick = false;
							ClickPosition = TouchStates [defaultTouchIndex].Position;
						}
						// IsHolding is still the previous frame's value here, because the clear
						// below runs after this branch. A press released within 1.024 s that never
						// drifted past the tolerance becomes a click. For example, a release at
						// 0.5 s clicks, but a release at 1.2 s does not.
						if (IsHolding && MouseDownTime < sameFingerBuffer) {
							NewClick = true;
						}
					}

					//Easy mode final flick calculation
					if (!GameSettings.Global.useTouchScreen && !IsHolding && GestureIsEnabled (GestureType.Flick)) {
						// Average drag velocity scaled to one frame: 900 px in 0.5 s at 1/60 s per
						// frame gives 30, which is above 20, so it flicks. 600 px gives exactly
						// 20, which does not.
						Vector2 player0Flick = (MouseDownPosition - TouchStates [defaultTouchIndex].Position) / MouseDownTime * elapsedTime;
						if (player0Flick.Length () > 20) {
							NewFlick = true;
							FlickAmount = player0Flick;
						}
					}

				} else if(TouchStates [defaultTouchIndex].TouchDown && TouchStates [defaultTouchIndex].Movement.Length () > 0) {
					// Only a held, moving touch that is neither new nor released scrolls, and it
					// reuses the slot's Movement sign.
					NewScroll = true;
					ScrollAmount = TouchStates [defaultTouchIndex].Movement;
				}



				// This runs after the release check, so the release frame still sees the hold
				// state from before.
				if (TouchStates [defaultTouchIndex].TouchDown) {
					MouseDownTime += elapsedTime;

				} else {
					IsHolding = false;
				}

				//update NewHold
				if (IsHolding) {
					//make sure finger hasn't moved too far since down
					if (Vector2.Distance (TouchStates [defaultTouchIndex].Position, MouseDownPosition) > maxTapJitterTolerance) {
						// Drifting past the tolerance cancels both a later click and a later hold.
						IsHolding = false;
					} else if (MouseDownTime > sameFingerBuffer && !GameSettings.Global.useTouchScreen) {
						//easy mode
						if (GestureIsEnabled (GestureType.Hold)) {
							// Without a touch screen, a still press longer than 1.024 s fires
							// NewHold once and then disarms, so it cannot repeat or turn into a
							// click.
							NewHold = true;
						}
						IsHolding = false;
					}
				}

			
				//Easy mode
				if (!GameSettings.Global.useTouchScreen && GestureIsEnabled (GestureType.Tap)) {
					// Without a touch screen, taps are synthesized from clicks, because no Tap
					// gesture sets them.
					NewTap = NewClick;
					TapPosition = ClickPosition;
				}
			} else {
				MouseDownTime = 0.0f;
				IsHolding = false;
			}
		}
			

		/// <summary>
		/// Lets a handler consume this frame's click, so later readers in the same frame see none.
		/// </summary>
		public void ClearCurrentClickState() {
			NewClick = false;
			NewTap = false;
			NewDoubleTap = false;
		}

		/// <summary>
		/// True if any bit of the gesture type is enabled on the panel.
		/// </summary>
		private static bool GestureIsEnabled(GestureType gestureType)
		{
			return (TouchPanel.EnabledGestures & gestureType) != 0;
		}

		/// <summary>
		/// These mouse-named queries all read the default touch slot.
		/// </summary>
		public bool IsMouseDown()
		{
			return TouchStates [defaultTouchIndex].TouchDown;
		}

		public bool IsMouseMiddleDown()
		{
			return false;
		}

		public bool IsMouseRightDown()
		{
			return false;
		}

		public bool LastMouseDown()
		{
			return TouchStates [defaultTouchIndex].LastDown;
		}

		public bool IsNewMousePress()
		{
			return TouchStates [defaultTouchIndex].NewTouch;
		}

		public bool IsNewMouseRelease()
		{
			return TouchStates [defaultTouchIndex].NewRelease;
		}

		public Vector2 GetMousePosition()
		{
			return TouchStates [defaultTouchIndex].Position;
		}

		/// <summary>
		/// Returns the first player index with a new press. With none, it returns false and sets
		/// the index to 0.
		/// </summary>
		public bool IsNewButtonPress(Buttons button, out int playerIndex)
		{
			for (int i = 0; i < MaxInputs; i++) {
				if (IsNewButtonPress (button, i)) {
					playerIndex = i;
					return true;
				}
			}
			playerIndex = 0;
			return false;
		}




		/// <summary>
		/// A negative index means "any player". Otherwise this is true only on the frame the button
		/// goes from up to down.
		/// </summary>
		public bool IsNewButtonPress(Buttons button, int playerIndex)
		{
			if (playerIndex < 0) {
				return IsNewButtonPress (button);
			}
			if (CurrentGamePadStates [playerIndex].IsButtonDown (button) && LastGamePadStates [playerIndex].IsButtonUp (button)) {
				return true;
			}

			return false;
		}

		public bool IsNewButtonPress(Buttons button)
		{
			for (int i = 0; i < MaxInputs; i++) {
				if (IsNewButtonPress (button, i)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// For example, with "left", X going from -0.1 to -0.5 returns true. The next frame, going
		/// from -0.5 to -0.6, returns false because the last value is already past the threshold.
		/// </summary>
		public bool IsNewLeftThumbStickPressed(ThumbDir dir, int playerIndex )
		{
			if (playerIndex < 0) {
				return IsNewLeftThumbStickPressed (dir);
			}
			switch (dir) {
			case ThumbDir.left:
				if (LastGamePadStates [playerIndex].ThumbSticks.Left.X > -thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Left.X < -thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.right:
				if (LastGamePadStates [playerIndex].ThumbSticks.Left.X < thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Left.X > thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.up:
				if (LastGamePadStates [playerIndex].ThumbSticks.Left.Y < thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Left.Y > thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.down:
				if (LastGamePadStates [playerIndex].ThumbSticks.Left.Y > -thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Left.Y < -thumbStickSensetivity) {
						return true;
					}
				}
				break;
			}
			return false;
		}

		public bool IsNewLeftThumbStickPressed(ThumbDir dir )
		{
			for (int i = 0; i < MaxInputs; i++) {
				if (IsNewLeftThumbStickPressed (dir,i)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same edge test as the left stick, on the right stick's axes.
		/// </summary>
		public bool IsNewRightThumbStickPressed(ThumbDir dir, int playerIndex )
		{
			if (playerIndex < 0) {
				return IsNewRightThumbStickPressed (dir);
			}
			switch (dir) {
			case ThumbDir.left:
				if (LastGamePadStates [playerIndex].ThumbSticks.Right.X > -thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Right.X < -thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.right:
				if (LastGamePadStates [playerIndex].ThumbSticks.Right.X < thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Right.X > thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.up:
				if (LastGamePadStates [playerIndex].ThumbSticks.Right.Y < thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Right.Y > thumbStickSensetivity) {
						return true;
					}
				}
				break;
			case ThumbDir.down:
				if (LastGamePadStates [playerIndex].ThumbSticks.Right.Y > -thumbStickSensetivity) {
					if (CurrentGamePadStates [playerIndex].ThumbSticks.Right.Y < -thumbStickSensetivity) {
						return true;
					}
				}
				break;
			}
			return false;
		}

		public bool IsNewRightThumbStickPressed(ThumbDir dir )
		{
			for (int i = 0; i < MaxInputs; i++) {
				if (IsNewRightThumbStickPressed (dir,i)) {
					return true;
				}
			}
			return false;
		}

		public bool IsButtonPress(Buttons button, int playerIndex)
		{
			if (CurrentGamePadStates [playerIndex].IsButtonDown (button)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Up-now and down-last; a negative index checks every player.
		/// </summary>
		public bool IsNewButtonRelease(Buttons button, int playerIndex)
		{
			if (playerIndex < 0) {
				return IsNewButtonRelease (button);
			}
			if (CurrentGamePadStates [playerIndex].IsButtonUp (button) && LastGamePadStates [playerIndex].IsButtonDown (button)) {
				return true;
			}
			return false;
		}

		public bool IsNewButtonRelease(Buttons button)
		{
			for (int i = 0; i < MaxInputs; i++) {
				if (IsNewButtonRelease (button,i)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The keyboard queries and the middle and right button queries report false in this class.
		/// </summary>
		public bool IsNewKeyPress(Keys key)
		{
			return false;
		}


		public bool IsNewKeyRelease(Keys key)
		{
			return false;
		}

		public bool IsKeyPress(Keys key)
		{
			return false;
		}

		/// <summary>
		/// Back cancels, on release or on press as requested; a negative index accepts any player.
		/// </summary>
		public virtual bool MenuCancel(int playerIndex, bool onrelease) {
			if (onrelease) {
				return IsNewButtonRelease (Buttons.Back, playerIndex);
			}
			return IsNewButtonPress (Buttons.Back, playerIndex);
		}
	}
}
