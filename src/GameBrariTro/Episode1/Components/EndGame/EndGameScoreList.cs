/*
 * Fills the end-of-game results menu. The constructor finds one kills label, name label, portrait
 * and cup image per player slot, by name, in the current menu, and reads the active player count
 * from the player-count list. Initialize shows only the active rows, writes each player's kills,
 * deaths, name and preview, then shows cups for the winners; Draw renders the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BrariTro.TextureMenu;

namespace BrariTro.Episode1.Components
{
    public class EndGameScoreList
    {
        public Label[] LabelKills { get; private set; }
        public Label[] LabelNames { get; private set; }
        public ImageItem[]PlayerImages{get;private set;}
        public ImageItem[]IconsImages{get;private set;}

        Menu endGame;
        GameBrariTro game;
        int activePlayers;
        
        public EndGameScoreList(GameBrariTro game, Menu endgame)
        {
            endGame = endgame;
            this.game = game;
            LabelKills = new Label[game.MaxPlayers];
            LabelNames = new Label[game.MaxPlayers];
            PlayerImages = new ImageItem[game.MaxPlayers];
            IconsImages = new ImageItem[game.MaxPlayers];
            // int.Parse throws if the selected value is not a number.
            activePlayers = int.Parse(game.ListPlayerCount.SelectedValue);
            for (int i = 0; i < game.MaxPlayers; i++)
            {
                // Names use 1-based numbers, so slot 0 reads the entries ending in 1; the as cast
                // yields null for an entry of another type.
                LabelKills[i] = MenuManager.Current.Displayables["resultLabelKillsPlayer" + (i + 1)] as Label;
                LabelNames[i] = MenuManager.Current.Displayables["resultLabelNamePlayer" + (i + 1)] as Label;
                PlayerImages[i] = MenuManager.Current.Displayables["resultsPlayer" + (i + 1)] as ImageItem;
                IconsImages[i] = MenuManager.Current.Displayables["resultsCup"+(i+1)] as ImageItem;
                    
                    }
        }
        public void Initialize()
        {
            for (int i = 0; i < game.MaxPlayers; i++)
            {
                // Rows from activePlayers up to MaxPlayers are hidden, and every cup is hidden
                // first, so winners marked by an earlier call are cleared.
                PlayerImages[i].Visible=(i < activePlayers);
                LabelNames[i].Visible=(i < activePlayers);
                LabelKills[i].Visible=(i < activePlayers);
                IconsImages[i].Visible = false;
            }
            for (int i = 0; i < activePlayers; i++)
            {
                LabelKills[i].Text = string.Format("Kills : {0}\nDeaths :{1}\n",
                    game.GameManager.Statistics[i].Kills,
                    game.GameManager.Statistics[i].Deaths);
                LabelNames[i].Text = game.PlayerNames[i].Text;
                PlayerImages[i].Texture = game.GameManager.Statistics[i].Character.preset.Preview;
            }
            markWinner();
        }

        private void markWinner()
        {
            int maxInst = 0;
            List<int> maxPlayers = new List<int>();

            // With a PositionFactor of 0, the rank is by kills, otherwise by lives. maxInst starts
            // at 0, so a player with 0 ties in at first: kills of 0, 3, 3 give the list [0], then
            // [1], then [1, 2]. If everyone has 0, everyone is marked a winner.
            if (game.GameManager.PositionFactor == 0)
            {
                for (int i = 0; i < activePlayers; i++)
                {
                    if (game.GameManager.Statistics[i].Kills == maxInst)
                    {
                        maxPlayers.Add(i);
                    }
                    else if (game.GameManager.Statistics[i].Kills > maxInst)
                    {
                        maxInst = game.GameManager.Statistics[i].Kills;
                        maxPlayers.Clear();
                        maxPlayers.Add(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < activePlayers; i++)
                {
                    if (game.GameManager.Statistics[i].Lives== maxInst)
                    {
                        maxPlayers.Add(i);
                    }
                    else if (game.GameManager.Statistics[i].Lives > maxInst)
                    {
                        maxInst = game.GameManager.Statistics[i].Lives;
                        maxPlayers.Clear();
                        maxPlayers.Add(i);
                    }
                }

            }

            // When the factor is Kills, a tie is narrowed to the players with the fewest deaths:
            // tied players 1 and 2 with deaths of 2 and 1 leave only player 2, while equal deaths
            // keep both.
            if (game.GameManager.PositionFactor == PositionFactors.Kills && maxPlayers.Count > 1)
            {
                //Dynatoteri epidosi se periptwsi isovathias
                int minDeaths = Int32.MaxValue;
                List<int> minPlayers = new List<int>();
                foreach (int i in maxPlayers)
                {
                    if(game.GameManager.Statistics[i].Deaths==minDeaths)
                    {
                        minPlayers.Add(i);
                    }
                    if(game.GameManager.Statistics[i].Deaths<minDeaths)
                    {
                        minDeaths = game.GameManager.Statistics[i].Deaths;
                        minPlayers.Clear();
                        minPlayers.Add(i);
                    }
                }
                maxPlayers = minPlayers;
                
            }
            // Every remaining index gets its cup shown, so a tie produces several cups.
            foreach (int i in maxPlayers)
            {
                IconsImages[i].Visible = true;
            }
        }
        public void Draw(GameTime gameTime)
        {
            // The menu draws through the shared SpriteBatch, which XNA requires to sit between
            // Begin and End.
            game.SpriteBatch.Begin();
            endGame.Draw(game.SpriteBatch, Color.White);
            game.SpriteBatch.End();
        }
    }
}
