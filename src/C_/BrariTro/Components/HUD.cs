/*
 * Shows per-player names, scores, power-up images and icons, plus a time label, from items of a
 * menu description. The constructor looks up the items by name for every possible player slot.
 * Initialize then shows only the active slots, applies level text colors and picks the icon
 * texture from the scoring mode. Each Update rewrites the score text from the game statistics, as
 * kills or lives. Draw renders the whole menu inside its own SpriteBatch Begin/End pair.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrariTro.TextureMenu;
using BrariTro.Episode1.Configuration;

namespace BrariTro.Episode1.Components
{
    public class HUD : DrawableGameComponent
    {
        private Menu hud;
        private GameBrariTro game;

        private Label labelTime;
        private ModelPreset powerUpTextures;
        public Label[] LabelPlayers{ get; private set; }
        public Label[] ScorePlayers{ get; private set; }
        public ImageItem[] PowerupImages{ get; private set; }
        public ImageItem[] Icons{ get; private set; }
        public string Time { get { return labelTime.Text; } set { labelTime.Text = value; } }


        private int activePlayers;


        public HUD(GameBrariTro game, Menu hudMenu)
            : base(game)
        {
            this.hud = hudMenu;
            this.game = game;

            // The maximum DrawOrder makes the HUD draw after other drawable components, so it
            // appears on top.
            this.DrawOrder = int.MaxValue;
            this.LabelPlayers = new Label[game.MaxPlayers];
            this.ScorePlayers = new Label[game.MaxPlayers];
            this.PowerupImages = new ImageItem[game.MaxPlayers];
            Icons = new ImageItem[game.MaxPlayers];
            // Single throws unless exactly one inactive item is a Label named labelTime.
            labelTime = hud.InactiveItems.Single(ad => (ad is Label) && ad.Name == "labelTime") as Label;
            activePlayers = this.game.PlayerCount;


            for (int i = 0; i < game.MaxPlayers; i++)
            {
                // Item names are one-based: slot 0 reads labelPlayer1. The as cast yields null if
                // an item has another type.
                LabelPlayers[i] = MenuManager.Current.Displayables["labelPlayer" + (i + 1)] as Label;
                ScorePlayers[i] = MenuManager.Current.Displayables["scorePlayer" + (i + 1)] as Label;
                PowerupImages[i] = MenuManager.Current.Displayables["imagePowerUp" + (i + 1)] as ImageItem;
                Icons[i] = MenuManager.Current.Displayables["icon" + (i + 1)] as ImageItem;
            }
        }

        public override void Initialize()
        {
            // Read again here because Initialize can run later than the constructor.
            activePlayers = game.PlayerCount;
            powerUpTextures = game.ModelPresets["PowerUps"];
            // Pads the level's color list with black until it has MaxPlayers entries, e.g. 2
            // colors and 4 players adds two, so indexing by slot stays in range.
            while (game.ActualLevel.Config.HudTextColors.Count < game.MaxPlayers)
                game.ActualLevel.Config.HudTextColors.Add(Color.Black);

            for (int i = 0; i < game.MaxPlayers; i++)
            {
                // Text and colors are set for every slot, but only slots below activePlayers are
                // shown.
                PowerupImages[i].Visible = i < activePlayers;
                LabelPlayers[i].Visible = i < activePlayers;
                LabelPlayers[i].Text = game.PlayerNames[i].Text;
                LabelPlayers[i].TextColor = game.ActualLevel.Config.HudTextColors[i];
                ScorePlayers[i].TextColor = game.ActualLevel.Config.HudTextColors[i];
                ScorePlayers[i].Visible = i < activePlayers;
                Icons[i].Visible = i < activePlayers;
                // With any other position factor the icon keeps the texture it already had.
                if (game.GameManager != null)
                {
                    if (game.GameManager.PositionFactor == PositionFactors.Lives)
                        Icons[i].Texture = powerUpTextures.Textures[8].Texture;
                    if (game.GameManager.PositionFactor == PositionFactors.Kills)
                        Icons[i].Texture = powerUpTextures.Textures[7].Texture;

                }


            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            // The menu's content is loaded only once, even if LoadContent runs again.
            if (!hud.ContentLoaded)
                hud.LoadContent(Game.Content);
        }

        public override void Update(GameTime gameTime)
        {

            if (game.GameManager.PositionFactor == PositionFactors.Kills)
                drawKills();
            else
                drawLives();
            base.Update(gameTime);
        }

        private void drawKills()
        {
            // Only active slots are refreshed, using the slot index to read the statistics.
            for (int i = 0; i < activePlayers; i++)
            {

                ScorePlayers[i].Text = game.GameManager.Statistics[i].Kills.ToString();
            }
        }
        private void drawLives()
        {
            for (int i = 0; i < activePlayers; i++)
            {
                ScorePlayers[i].Text = game.GameManager.Statistics[i].Lives.ToString();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Begin with default settings, closed right after the menu is drawn.
            game.SpriteBatch.Begin();

            hud.Draw(game.SpriteBatch, Color.White);
            game.SpriteBatch.End();
        }
    }
}
