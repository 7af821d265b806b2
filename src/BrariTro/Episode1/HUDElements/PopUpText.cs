using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.HUDElements
{
    /// <summary>
    /// A short text shown over a fighter for a few seconds (kill streaks, power-ups).
    /// </summary>
    public class PopUpText
    {
        SpriteFont font;
        string text = string.Empty;
        Color color;
        float timeLeft;

        public PopUpText(SpriteFont font)
        {
            this.font = font;
        }

        /// <summary>
        /// The shown text, empty when none shows.
        /// </summary>
        public string Text
        {
            get { return timeLeft > 0 ? text : string.Empty; }
        }

        public void SetText(string text)
        {
            SetText(text, Color.White);
        }

        public void SetText(string text, Color color)
        {
            SetText(text, color, 2);
        }

        /// <summary>
        /// Shows the text for the given seconds; an empty text hides what showed.
        /// </summary>
        public void SetText(string text, Color color, int seconds)
        {
            this.text = text;
            this.color = color;
            timeLeft = seconds;
        }

        public void Update(GameTime gameTime)
        {
            timeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Draws the text centred above the given screen point, fading out in its last half second.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Vector2 size = font.MeasureString(text);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, text, position - new Vector2(size.X / 2, size.Y), color * MathHelper.Clamp(timeLeft * 2, 0, 1));
            spriteBatch.End();
        }
    }
}
