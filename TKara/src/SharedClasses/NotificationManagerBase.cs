/*
 * Queues text notifications and shows them one at a time as a box that rises from the bottom edge,
 * waits, then sinks away. Update drives animTime from 0 to 1 at 2 per second and holds it at 1 for
 * 3.5 seconds. It then lowers animTime back to 0 and removes the head of the queue. Draw positions
 * and fades the box from animTime and records its rectangle. HandleInput uses that rectangle to
 * detect clicks on the shown item and passes them to the virtual ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Drawing;
using SharedClasses.Helpers.Ads;

namespace SharedClasses
{
	public class NotificationManagerBase
	{
		public static NotificationManagerBase Global;
		protected struct Notification
		{
			public string Text;
			public int ItemID;
			public string ItemType;
			public int UserID;
			public Texture2D texture;
			public Rectangle srcrec;
		}

		/// <summary>
		/// Static, so each new manager replaces the queue for all instances; the head entry is the
		/// one being shown.
		/// </summary>
		static List<Notification> notifications;

		/// <summary>
		/// 0 is hidden and 1 is fully shown; it drives both the slide and the alpha fade.
		/// </summary>
		float animTime;
		/// <summary>
		/// Seconds left to stay fully shown; it is reset to the maximum each time the fade-out
		/// starts.
		/// </summary>
		float waitTime;
		const float waitTimeMax = 3.5f;

		bool transitioningOn;

		protected Color boxColor = new Color (85, 109, 31);
		protected Color boxBorderColor = new Color (85, 109, 31);
		protected float maxBoxWidth = 480f;
		protected float maxBoxHeight = 72f;
		protected int borderWidth = 3;

		protected float fontOffset = 16.0f;

		SpriteFont font;
		/// <summary>
		/// Box bounds from the latest Draw, used by HandleInput to hit-test.
		/// </summary>
		Rectangle itemRectangle;
		bool itemPressed;

		float maxFontScale;

		public NotificationManagerBase(ContentManager content, SpriteFont _font,float _maxFontScale)
		{
			animTime = 0.0f;
			transitioningOn = true;
			itemPressed = false;
			waitTime = NotificationManagerBase.waitTimeMax;

			notifications = new List<Notification>();

			font = _font;
			maxFontScale = _maxFontScale;

			Global = this;
		}

		public void Add(string message)
		{
			Add (message, 0, null, 0, null, Rectangle.Empty);
		}

		public void Add(string message, int itemid, string itemtype)
		{
			Add (message, itemid, itemtype, 0);
		}

		public virtual void Add(string message, int itemid, string itemtype,int userid)
		{
			Add (message, itemid, itemtype, userid, null, Rectangle.Empty);
		}

		public virtual void Add(string message, int itemid, string itemtype,int userid, Texture2D texture,Rectangle srcrec)
		{
			// Null or empty messages are dropped. The check runs before trimming, so a
			// whitespace-only message is queued as empty text.
			if (message != null && message.Length > 0) {
                message = message.Trim();
				notifications.Add(new Notification {
					Text = message,
					ItemID = itemid,
					ItemType = itemtype,
					UserID = userid,
					texture = texture,
					srcrec = srcrec
				});
			}
		}

		public void HandleInput(InputState input)
		{
			itemPressed = false;
			// Input counts only while the box is fully shown and the head has a non-empty
			// ItemType.
			if (animTime == 1.0f) {
				if (input.IsMouseDown() || input.NewClick) {
					if (notifications.Count > 0) {
						Notification noti = notifications [0];
						if (noti.ItemType != null && noti.ItemType.Length > 0) {
							if(InputHelper.ClickedOnObject (input.GetMousePosition (), itemRectangle)) {
								if(input.NewClick) {
									ItemClicked (noti);
									// The click is consumed, so later handlers in the same frame
									// do not also react to it.
									input.NewClick = false;
									input.NewTap = false;
								}
								itemPressed = true;
							}
						}
					}
				}
			}
		}

		protected virtual void ItemClicked(Notification notification)
		{
			
		}

		public void Update(float elapsedTime)
		{
			if (notifications.Count > 0) {
				if (transitioningOn) {
					// At 2 per second, the slide in takes 0.5 s, and so does the slide out.
					animTime = Math.Min (1.0f, animTime + (elapsedTime * 2.0f));
					if (animTime == 1.0f) {
						waitTime -= elapsedTime;
						if (waitTime <= 0.0f) {
							transitioningOn = false;
							waitTime = NotificationManagerBase.waitTimeMax;
						}
					}
				}else {
					animTime = Math.Max (0.0f, animTime - (elapsedTime * 2.0f));
					if (animTime == 0.0f) {
						// The next notification starts its slide in from zero on the following
						// Update.
						notifications.RemoveAt (0);
						transitioningOn = true;
					}
				}
			}
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			if (notifications.Count > 0) {

				int yOffset = 0;
				// A bottom-placed active ad pushes the box up by the ad height.
				if (AdHelperBase.Current != null && AdHelperBase.Current.Active && AdHelperBase.Current.DisplayAds) {
					if (AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.landscapeBottom || AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.smallBottom) {
						yOffset = AdHelperBase.Current.AdHeight;
					}
				}

				Notification noti = notifications [0];

				Color clr = boxColor * animTime;
				Color clrBorder = boxBorderColor * animTime;


				// For example, a 1920×1080 screen at DPIScale 1 gives a width of min(480, 1080) =
				// 480, centred at x = 720.
				int width = Math.Min( (int)(maxBoxWidth * GameSettings.Global.DPIScale),Math.Min(GameSettings.Global.screenResolution.X,GameSettings.Global.screenResolution.Y) );
				int height = (int)(maxBoxHeight * GameSettings.Global.DPIScale);

				// The top edge rises with animTime: a height of 72 at 0.5 gives y = 1080 − 36 =
				// 1044.
				itemRectangle = new Rectangle( (GameSettings.Global.screenResolution.X - width)/2, (int)(GameSettings.Global.screenResolution.Y - height*animTime) - yOffset, width, height);

				Vector2 fontSize = font.MeasureString( noti.Text);

				// The text shrinks to fit the box width plus padding, but never grows past
				// maxFontScale.
				float fontScale = Math.Min (maxFontScale, itemRectangle.Width / (fontSize.X + fontOffset));


				spriteBatch.Begin (SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);

				DrawingManager.DrawFilledRectangle (1.0f, new Rectangle(itemRectangle.X - borderWidth,itemRectangle.Y - borderWidth, itemRectangle.Width + borderWidth*2,itemRectangle.Height + borderWidth*2), clrBorder, true, spriteBatch);
				// While pressed, each colour channel is halved to darken the box.
				DrawingManager.DrawFilledRectangle (1.0f, itemRectangle, itemPressed ? new Color ((clr.R/2), (clr.G/2), (clr.B/2)) : clr, true, spriteBatch);

                if (noti.srcrec.Width > 0) {
					// The icon is scaled to fit 4 px inside top and bottom, capped at MenuScale,
					// and is vertically centred at the left edge.
					float iconScale = Math.Min (GameSettings.Global.MenuScale, (itemRectangle.Height - 8f) / noti.srcrec.Height);
					spriteBatch.Draw (noti.texture, new Vector2(itemRectangle.X + 4, itemRectangle.Y + itemRectangle.Height*0.5f), noti.srcrec, Color.White*animTime, 0f, new Vector2(0f,noti.srcrec.Height*0.5f), iconScale, SpriteEffects.None, 0f);
                }

                spriteBatch.DrawString (font, noti.Text, new Vector2(itemRectangle.X + (itemRectangle.Width*0.5f), itemRectangle.Y + (itemRectangle.Height*0.5f)), Color.Black*animTime, 0.0f, new Vector2 (fontSize.X * 0.5f, fontSize.Y * 0.5f), fontScale, SpriteEffects.None, 0.0f);

				spriteBatch.End ();
			}
		}
	}
}
