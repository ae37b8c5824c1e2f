// Stand-in for MonoGame's Android GamePad: the phone's Back key is player one's Back button, as
// MonoGame's Android build reports it. Here the Escape key is the phone's Back key.
extern alias mg;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Shadows the package's GamePad (CS0436), as Game does.</summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state = mg::Microsoft.Xna.Framework.Input.GamePad.GetState(playerIndex);
            if (playerIndex == PlayerIndex.One && Keyboard.GetState().IsKeyDown(Keys.Escape))
                return new GamePadState(state.ThumbSticks, state.Triggers, new GamePadButtons(Buttons.Back), state.DPad);
            return state;
        }
    }
}
