/*
 * Shows up to fifteen timed text messages stacked on screen, each fading out over its last two
 * seconds. A fixed pool of Message objects is built once; AddMessage reuses the slot with the
 * least time left, and Update counts times down, sets tints, gathers live messages into
 * m_activeMessageList sorted by remaining time and lays them out. Draw renders that list, so it
 * shows what the latest Update built. While the soonest-expiring message fades, the whole stack's
 * starting Y slides from one double-line height toward zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;


namespace ProjectB
{
	public class MessageOverlay : Scenario
	{
		private const float MaxFadeTime = 2.0f;
		/// <summary>
		/// Lets Update turn remaining seconds into alpha with a multiply: 1 s left gives 0.5, and 2
		/// s or more gives 1 after clamping.
		/// </summary>
		private const float MaxFadeTimeInv = 1.0f / MaxFadeTime;
		private readonly Vector2 MessageBarMiddle = new Vector2(0.2f, 0.05f);
		private readonly Vector2 MessageBarScale = new Vector2(0.4f, 0.1f);
		private readonly Vector2 DoubleLineScale = new Vector2(0.4f, 0.1f);
		private readonly Vector2 SingleLineScale = new Vector2(0.4f, 0.05f);
		private readonly Vector3 FontColor = new Vector3(1.0f, 0.9f, 0.5f);
		private const float Margin = 0.1f;
		private const float MessageBarLength = 0.4f;
		private const float MessageBarWidth = 0.1f;
		private const int MaxMessages = 15;

		private Message[] m_screenMessages;
		private List<Message> m_activeMessageList;
		private MessageImportanceCompararer m_msgComparer;

		private bool m_scrolling;
		private float m_scrollTime;
		private float m_scrollTimeInv;

		private bool m_leftAlign;
		private float m_scale;
		private bool m_showBackground;

		private class Message
		{
			public bool Active;
			public ScreenSprite Sprite;
			public ScreenText Text;
			public bool TwoLines;
			public float Time;
			public Vector3 Color;
		}


		private class MessageImportanceCompararer : IComparer<Message>
		{
			/// <summary>
			/// Returns -1 when x has less time left and 1 otherwise, equal times included, so the
			/// sorted list runs from soonest-expiring to latest.
			/// </summary>
			public int Compare(Message x, Message y)
			{
				int sign = 1;
				if (x.Time < y.Time)
				{
					sign = -1;
				}
				return sign;
			}

		}

		
		/// <summary>
		/// Every pooled message gets its sprite and text object here, so AddMessage and Update only
		/// reconfigure existing objects.
		/// </summary>
		public MessageOverlay(GameManager game, bool leftAlign, float scale, bool showBackground)
			: base(game)
		{
			m_leftAlign = leftAlign;
			m_scale = scale;
			m_showBackground = showBackground;

			m_screenMessages = new Message[MaxMessages];
			m_activeMessageList = new List<Message>(MaxMessages);

			m_msgComparer = new MessageImportanceCompararer();

			m_scrolling = false;
			m_scrollTime = 0.0f;
			m_scrollTimeInv = 0.0f;

			Handle<SpriteFont> font = new Handle<SpriteFont>("fnt_teen_small");
			Handle<Texture2D> bg = new Handle<Texture2D>("ui_messagewindow");

			Vector2 messageBarScale = MessageBarScale * scale;

			for (int i = 0; i < MaxMessages; i++)
			{
				m_screenMessages[i] = MakeMessage(bg, font, ref messageBarScale);
			}
		}


		private Message MakeMessage(Handle<Texture2D> bg, Handle<SpriteFont> font, ref Vector2 scale)
		{
			ScreenSprite screenSprite = new ScreenSprite(bg, Vector2.Zero, scale);
			Message message = new Message();
			message.Sprite = screenSprite;
			message.Text = new ScreenText(font, Vector2.Zero, scale);
			message.Text.Alignment = ScreenText.Justification.Centered;

			return message;
		}


		public override void SwitchModeStart(RunTime runTime)
		{
		}


		public override void SwitchModeEnd(RunTime runTime)
		{
		}


		public void AddMessage(string firstLine)
		{
			AddMessage(firstLine, null);
		}


		public void  AddMessage(string firstLine, string secondLine)
		{
			AddMessage(firstLine, secondLine, 5.0f, FontColor);
		}


		public void AddMessage(string firstLine, string secondLine, float time, Vector3 color)
		{
			// Picks the slot with the smallest Time: expired slots have Time 0 and are reused
			// first, and when all fifteen are live the one closest to expiring is overwritten. A
			// slot is only chosen by the loop if its Time is below 1000; otherwise slot 0 is used.
			float oldestMessageTime = 1000.0f;
			Message screenMessage = m_screenMessages[0];

			for (int i = 0; i < m_screenMessages.Length; i++)
			{
				if (oldestMessageTime > m_screenMessages[i].Time)
				{
					screenMessage = m_screenMessages[i];
					oldestMessageTime = screenMessage.Time;
				}
			}
			screenMessage.Active = true;
			screenMessage.Time = time;
			screenMessage.Color = color;

			if (secondLine != null)
			{
				screenMessage.Text.Scale = DoubleLineScale * m_scale;
				StringBuilder txt = screenMessage.Text.Text;
				// The text object's own StringBuilder is emptied and refilled in place.
				txt.Length = 0;
				txt.AppendLine(firstLine);
				txt.Append(secondLine);
				screenMessage.TwoLines = true;
			}
			else
			{
				screenMessage.Text.Scale = SingleLineScale * m_scale;
				StringBuilder txt = screenMessage.Text.Text;
				txt.Length = 0;
				txt.Append(firstLine);
				screenMessage.TwoLines = false;
			}
		}


		public override void Update(RunTime runTime)
		{
			float frameTime = runTime.FrameTime;

			int numScreenMessages = m_screenMessages.Length;

			m_activeMessageList.Clear();

			for (int i = 0; i < numScreenMessages; i++)
			{
				Message message = m_screenMessages[i];
				if (message.Active)
				{
					// With the default 5 s, a message stays fully opaque until 2 s remain, then
					// fades linearly to zero; its background sprite uses the same alpha.
					float remainingTime = message.Time - frameTime;
					if (remainingTime > 0.0f)
					{
						float alpha = remainingTime * MaxFadeTimeInv;
						if (alpha > 1.0f)
						{
							alpha = 1.0f;
						}

						message.Time = remainingTime;
						Color fg = new Color(message.Color.X, message.Color.Y, message.Color.Z, alpha);
						Color bg = new Color(1.0f, 1.0f, 1.0f, alpha);
						message.Text.Tint = fg;
						message.Sprite.Tint = bg;

						m_activeMessageList.Add(message);
					}
					else
					{
						// Resetting Time to 0 makes AddMessage pick this slot before any live
						// message.
						message.Active = false;
						message.Time = 0.0f;
					}
				}
			}

			m_activeMessageList.Sort(m_msgComparer);
			numScreenMessages = m_activeMessageList.Count;

			if (numScreenMessages > 0)
			{
				Message message = m_activeMessageList[0];
				// The scroll follows the first, soonest-expiring message: it starts when that
				// message enters its fade window, records its time as the scroll length, and
				// scrollAmt runs from 1 to 0. It stops when the countdown passes zero or when the
				// leading message has more than 0.1 s beyond the countdown, meaning another
				// message now leads.
				float scrollTime = m_scrollTime - frameTime;
				float scrollAmt = 1.0f;
				if (m_scrolling)
				{
					if ((scrollTime < 0.0f) || ((message.Time - 0.1f) > scrollTime))
					{
						/*Stopped Scrolling since it has been to long*/
						m_scrolling = false;
					}
					else
					{
						m_scrollTime = scrollTime;
						scrollAmt = scrollTime * m_scrollTimeInv;
					}
				}
				else
				{
					// The 0.01 lower limit keeps m_scrollTimeInv from dividing by a near-zero
					// time.
					if ((message.Time <= MaxFadeTime) && (message.Time > 0.01f ))
					{
						/*Begin Scrolling since this one is fading out*/
						m_scrolling = true;
						m_scrollTime = message.Time;
						m_scrollTimeInv = 1.0f / message.Time;
					}
				}
				float xPosAmt;
				if (m_leftAlign)
				{
					xPosAmt = Margin;
				}
				else
				{
					// Right alignment puts the bar's right edge at 0.9; with scale 1 the bar
					// starts at x = 0.5.
					xPosAmt = 0.9f - (MessageBarLength * m_scale);
				}
				Vector2 doubleLineScale = DoubleLineScale * m_scale;
				Vector2 singleLineScale = SingleLineScale * m_scale;

				// Each row advances by its bar height plus a 0.01 gap; at scale 1 two-line rows
				// step 0.11 and single-line rows 0.06.
				float doubleHeight = DoubleLineScale.Y * m_scale + Margin * 0.1f;
				float singleHeight = SingleLineScale.Y * m_scale + Margin * 0.1f;
				Vector2 messageBarMiddle = MessageBarMiddle * m_scale;
				Vector2 messageBarMiddleSingle = messageBarMiddle;
				// Single-line text is centred at half the middle offset's Y, matching the halved
				// bar height (0.025 at scale 1).
				messageBarMiddleSingle.Y *= 0.5f;
				Vector2 pos = new Vector2(xPosAmt, doubleHeight * scrollAmt);
				for (int j = 0; j < numScreenMessages; j++)
				{
					message = m_activeMessageList[j];
					message.Sprite.Position = pos;
					if (message.TwoLines)
					{
						message.Text.Position = pos + messageBarMiddle;
						message.Sprite.Scale = doubleLineScale;
						pos.Y += doubleHeight;
					}
					else
					{
						message.Text.Position = pos + messageBarMiddleSingle;
						message.Sprite.Scale = singleLineScale;
						pos.Y += singleHeight;
					}
				}
			}
		}


		public override void Draw(Renderer renderer, RunTime runTime)
		{
			int num = m_activeMessageList.Count;
			for (int i = 0; i < num; i++)
			{
				Message message = m_activeMessageList[i];
				if (m_showBackground)
				{
					// Each background is pushed before its text, and FlushSprites runs once after
					// the whole list.
					renderer.Push(message.Sprite);
				}
				renderer.Push(message.Text);
			}
			renderer.FlushSprites();
		}
	}
}
