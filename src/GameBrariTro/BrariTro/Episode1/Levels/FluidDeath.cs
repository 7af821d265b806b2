/*
 * Draws an animated water surface as a game component. LoadContent calls ReloadConfig, which loads
 * the model, the textures and a toon water shader, sets the shader parameters once and gives that
 * shader to every mesh part. Draw then only advances time and the texture frame. If the configured
 * model path is blank, nothing loads and Draw does nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace BrariTro.Episode1.Levels
{
	public class FluidDeath:DrawableGameComponent,BrariTro.Episode1.Components.IConfigComponent
	{
		public float amplitude=0.005f;
		public float factor = 5.0f;
        public List<Texture2D> Textures;
		public FluidDeath(GameBrariTro game,FluidDeathConfig config)
			:base(game)
		{
			Config=config;
            Game = game;
		}
		public FluidDeathConfig Config
		{
			get;
			private set;
		}
		public Model Water
		{
			get;
			private set;
		}
		public Effect effect
		{
			get;
			private set;
		}
		public GameBrariTro Game { get; private set; }
        public double TimeToSwitch;
        public int TextureIndex = 0;
		protected override void LoadContent()
		{
			base.LoadContent ();
			 ReloadConfig();
		}

		public float Time;
		public override void Draw (GameTime gameTime)
		{
			if(Water==null)
				return;
            // TimeToSwitch counts down in milliseconds and Config.Period is the frame length: with
            // a Period of 200 and 16.7 ms frames, the texture advances about every 12 frames and
            // wraps to index 0 after the last path.
            float spanParam = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            TimeToSwitch -= spanParam;
            if (TimeToSwitch < 0)
            {
                TimeToSwitch = Config.Period;
                TextureIndex++;
                if (TextureIndex >= Config.TexturePaths.Count)
                    TextureIndex = 0;
                if (Textures.Count > 0)
                    effect.Parameters["Texture"].SetValue(Textures[TextureIndex]);
            }
			Game.GraphicsDevice.BlendState=BlendState.Opaque;
			Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			// Time is in seconds and only grows; the shader receives it on every frame to move the
			// waves.
			Time+=(float)gameTime.ElapsedGameTime.TotalSeconds;
			effect.Parameters["Time"].SetValue(Time);
			foreach(var mesh in Water.Meshes)
			{
				mesh.Draw();
			}
			base.Draw (gameTime);
		}
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
		public void UpdateWorld()
        {
        }
		public void ReloadConfig()
		{
            UpdateWorld();
			// A null or whitespace path returns before World, the effect and Textures are set,
			// which leaves Water null.
			if(Config.WaterPath!=null && Config.WaterPath.Trim()!=string.Empty)
				Water=Game.Content.Load<Model>(Config.WaterPath);
			else
				return;

            // XNA multiplies row vectors, so the model is rotated about Y, then about X, then
            // scaled by 10, and finally moved to Config.Position.
            World = Matrix.CreateRotationY(MathHelper.ToRadians(90)) *
                  Matrix.CreateRotationX(MathHelper.ToRadians(180)) *
                  Matrix.CreateScale(10) *
                  Matrix.CreateTranslation(Config.Position);
				effect=Game.Content.Load<Effect>("Shaders\\CartoonWaterEffect");
            Textures = new List<Texture2D>();
            for (int i = 0; i < Config.TexturePaths.Count; i++)
            
                Textures.Add(Game.Content.Load<Texture2D>(Config.TexturePaths[i].Path));
            
            effect.Parameters["TextureEnabled"].SetValue(false);
            if (Textures.Count > 0)
            {
                effect.Parameters["Texture"].SetValue(Textures[TextureIndex]);
                effect.Parameters["TextureEnabled"].SetValue(true);
            }
			effect.CurrentTechnique=effect.Techniques["Toon"];
			effect.Parameters["World"].SetValue(World);
			// View and projection are copied here at reload time; Draw does not refresh them.
			effect.Parameters["View"].SetValue(Game.ViewMatrix);
			effect.Parameters["Projection"].SetValue(Game.ProjectionMatrix);
            effect.Parameters["WorldViewProjection"].SetValue(World * Game.ViewMatrix * Game.ProjectionMatrix);
            effect.Parameters["Amplitude"].SetValue(amplitude);
			effect.Parameters["PeriodX"].SetValue((float)Config.Period);
			effect.Parameters["PeriodZ"].SetValue((float)Config.Period);

			Vector3 lightDirection = new Vector3(0, -1, 0);
			effect.Parameters["LightDirection"].SetValue(Vector3.Transform(lightDirection,Matrix.CreateRotationY(rotationLightY)));

			// Assigning the effect to each part is what makes mesh.Draw in Draw use the water
			// shader.
			foreach (ModelMesh mesh in Water.Meshes)
			{
				foreach (var part in mesh.MeshParts)
					part.Effect = effect;
			}
		}
		public float rotationX=MathHelper.Pi-0.1f;
        public float rotationLightY = -3.3f;
	    public float scale = 100f;
	    public float posy =65f;
	    private Matrix World;
	}
}
