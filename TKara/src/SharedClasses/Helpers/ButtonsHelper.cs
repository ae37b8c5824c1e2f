/*
 * Keeps an ordered list of buttons and turns one frame of pointer input into a result code: the
 * index of the button hit by a new click, -2 when a held press is over a button (which is then
 * flagged TouchDown), or -1 otherwise. A new click takes priority over a held press, and the first
 * button in list order whose touch area holds the point wins. Draw renders every button with the
 * same alpha.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine.Drawing;

namespace SharedClasses.Helpers
{
    class ButtonsHelper : List<Button>
    {
        public int HandleInput(InputState input)
        {
            bool clicked = false;
            bool mouseDown = false;

            if (input.NewClick)
            {
                clicked = true;
            }
            else if (input.IsMouseDown())
            {
                mouseDown = true;
            }
            if (clicked || mouseDown)
            {
                int ind = 0;
                foreach (Button btn in this)
                {
                    // A new click is tested at the recorded click position, and a held press at
                    // the current mouse position.
                    if ((clicked && InputHelper.ClickedOnObject(input.ClickPosition, btn.TouchArea))
                        || (!clicked && InputHelper.ClickedOnObject(input.GetMousePosition(), btn.TouchArea)))
                    {
                        if (clicked)
                        {
                            return ind;
                        }
                        // A held press only marks the button; it never returns an index.
                        btn.TouchDown = true;
                        return -2;
                    }
                    ind++;
                }
            }
            return -1;
        }
        
        public void Draw(float alpha, SpriteBatch _spriteBatch)
        {
            foreach (Button btn in this)
            {
                btn.Draw(alpha, _spriteBatch);
            }
        }
    }
}
