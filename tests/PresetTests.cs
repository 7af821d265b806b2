/*
 * Checks the shipped presets and default controls. The first test loads the preset catalogue
 * through the content manager of the game shared by the "Game" collection. It checks the counts of
 * level and character presets, that every preview and the controller and power-up textures are
 * loaded, and that name lookups return the listed instances. The second test reads three default
 * control files and checks that they share no keys. It then saves two of them under one name to
 * confirm that the reload returns the later one.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Controller;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The presets shipped in Content\Presets.xml, and the default keys of the keyboard players.
    /// </summary>
    [Collection("Game")]
    public class PresetTests
    {
        /// <summary>
        /// xUnit injects the collection's shared fixture, so every test here reuses one game
        /// instance.
        /// </summary>
        readonly GameFixture fixture;

        public PresetTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EveryPresetLoadsWithItsTextures()
        {
            ModelCollector presets = ModelCollector.Load(fixture.Game.Content);

            ModelPreset[] levels = presets.Where(p => p.PresetType == ModelPresetType.Level).ToArray();
            Assert.Equal(2, levels.Length);
            // Param is resolved against the test output directory, and it is passed as the failure
            // message to show which level is missing.
            Assert.All(levels, l => Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, l.Param)), l.Param));
            ModelPreset[] characters = presets.Where(p => p.PresetType == ModelPresetType.Character).ToArray();
            Assert.Equal(4, characters.Length);
            Assert.Equal(4, characters.Select(c => c.ModelName).Distinct().Count());
            Assert.All(levels.Concat(characters), p => Assert.NotNull(p.Preview));
            // Assert.Same requires the name indexer to return the very instance listed, not an
            // equal copy.
            Assert.All(characters, c => Assert.Same(c, presets[c.ModelName]));

            ModelPreset controllers = presets["Controllers"];
            foreach (string name in new[] { "GamepadPC", "WP7", "GamepadXBOX", "Keyboard1", "Keyboard4", "Keyboard" })
            {
                Assert.NotNull(controllers[name].Texture);
            }
            // The ninth controller texture is checked by position, not by name.
            Assert.NotNull(controllers.Textures[8].Texture);
            // Exactly nine power-up textures must have loaded.
            Assert.Equal(9, presets["PowerUps"].Textures.Count(t => t.Texture != null));
        }

        [Fact]
        public void DefaultControlsOfThreePlayersDoNotShareKeys()
        {
            XmlSerializer xs = new XmlSerializer(typeof(ControlConfig));
            ControlConfig[] configs = Enumerable.Range(1, 3).Select(i =>
            {
                // This reads Defaults/Player 1.controls through Player 3.controls; each stream is
                // disposed before the next file is opened.
                using (Stream s = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Defaults", "Player " + i + ".controls")))
                {
                    return (ControlConfig)xs.Deserialize(s);
                }
            }).ToArray();

            Assert.All(configs, c => Assert.Equal(7, c.Count));
            // All three pairs are compared, so any key shared by any two players fails the test.
            Assert.False(configs[0].Intersects(configs[1]) || configs[0].Intersects(configs[2]) || configs[1].Intersects(configs[2]));

            // saved over a longer file of the same name, a configuration comes back whole, with its player name
            configs[0].PlayerName = "Fighter 1";
            configs[0].Save("Controls test");
            configs[1].PlayerName = "Fighter 2";
            configs[1].Save("Controls test");
            ControlConfig saved = ControlConfig.Load("Controls test");
            // Equality with the second configuration fails if anything left over from the first
            // save is read back.
            Assert.Equal(configs[1], saved);
            Assert.Equal("Fighter 2", saved.PlayerName);
        }
    }
}
