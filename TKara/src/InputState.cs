/*
 * Input state with a fixed touch-input limit, and enums that name the analog and digital menu
 * actions the game reads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using SharedClasses;

public class InputState : InputStateBase
{
    public static int MaxTouchInputs = 4;
    
    public InputState()
        : base(MaxTouchInputs, InputStateBase.MaxInputs){}

    public enum InputActionName_analog
    {
      cursor_move,
      /// <summary>
      /// As the last member, its value equals the number of analog actions, so it can size arrays
      /// indexed by this enum.
      /// </summary>
      length
    }

    public enum InputActionName_digital
    {
        menu_up,
        menu_down,
        menu_left,
        menu_right,
        menu_leftskip,
        menu_rightskip,
        menu_select,
        menu_cancel,
        cursor_select,
        menu_help,
        menu_pause,
        menu_signin,
        menu_settings,
        /// <summary>
        /// As the last member, its value equals the number of digital actions, so it can size
        /// arrays indexed by this enum.
        /// </summary>
        length
    }
}
