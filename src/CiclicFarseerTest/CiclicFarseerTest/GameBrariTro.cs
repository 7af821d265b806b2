using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Nuclex.Input;
using Nuclex.Input.Devices;

using CyviTia;
using CyviTia.Phone.Net;
using CyviTia.XNA.RemoteController;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using BrariTro.Util;
using BrariTro.TextureMenu;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Components.Particles;
using BrariTro.Episode1.Components.Particles.ParticleSystems;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Controller.AI;
using BrariTro.Episode1.Controller.Net;
using BrariTro.Episode1.Defaults;
using BrariTro.Episode1.Levels;
using BrariTro.Episode1.Util;

using ExternalClasses.Animations;
using ExternalClasses.Controls;
using ExternalClasses.Sounds;

namespace BrariTro.Episode1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameBrariTro : Microsoft.Xna.Framework.Game
    {
        public const float InitCameraDistance = 8.0F;
        private const float MeterInPixels = 64F;

        GraphicsDeviceManager graphics;
        KeyboardState keyboardState;
        RenderTarget2D fileRender;
        TouchController touchController;
        bool doScreenshot = false;
        bool gameInitializing = false;
        string initializedLevel = null;
        GraphicsDevice levelEditor = null;

        MulticastClient client;
        public bool ContentLoaded { get; private set; }
        GameSession session;

        public Animations AnimData { get; private set; }
        public SoundEffectsCollection SoundEffectsData { get; private set; }

        #region Loading
        Texture2D loading;
        Texture2D loadingProgressPoint;
        Action<GameTime> drawCallback;
        Action<GameTime> updateCallback;
        int loadingPoints = 0;
        #endregion

        #region Render
        public SpriteBatch SpriteBatch { get; set; }
        public World PhysicsWorld { get; private set; }

        public Matrix ViewMatrix { get; private set; }
        public Matrix ProjectionMatrix { get; private set; }

        public Dictionary<string, PlayableCharacter> characters { get; private set; }
        public Dictionary<string, APlayer> players { get; private set; }

        Perspective perspective;
        Camera camera;
        #endregion

        #region Shared objects
        public ModelCollector ModelPresets { get; private set; }
        public HUD Hud { get; private set; }
        public EndGameScoreList EndGameMenu { get; private set; }
        public GameStateManager GameManager { get; set; }
        public Point ScreenSize { get { return new Point(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight); } }
        public bool DynamicCamera { get { return ChboxCamera.IsChecked; } }
        public string PendingNextScreen { get; internal set; }
        #endregion

        public InlineTextureList[] ListCharacterModels { get; private set; }
        public Textbox[] PlayerNames { get; private set; }
        public Checkbox[] AIStatuses { get; private set; }

        public InlineTextureList ListMaps { get; private set; }
        public Checkbox ChboxFullscreen { get; private set; }
        public Checkbox ChboxCamera { get; private set; }
        public Checkbox ChboxVsync { get; private set; }
        public Checkbox ChboxMultisampling { get; private set; }
        public InlineStringList ListChangeResolution { get; private set; }
        public InlineStringList ListPlayerCount { get; private set; }
        public InlineStringList ListLevelTime { get; private set; }
        public InlineStringList ListGameType { get; private set; }
        public InlineStringList ListKillsCount { get; private set; }
        public InlineStringList ListLivesCount { get; private set; }
        public Label LabelKillsCount { get; private set; }
        public Label LabelLivesCount { get; private set; }
        public Label LabelLevelTime { get; private set; }
        public Label LabelNowPlaying { get; private set; }

        public ListView ListViewGroup { get; private set; }
        public ListView ListViewMessages { get; private set; }
        public ImageItem[] ControllerImages { get; private set; }

        public Textbox TextBoxMultiplayerName { get; private set; }
        public MenuItem MenuItemReady { get; private set; }
        public MenuItem MenuItemCancel { get; private set; }
        public MenuItem MenuItemResume { get; private set; }
        public MenuItem MenuItemPause { get; private set; }

        public Level ActualLevel { get; private set; }
        public int MaxPlayers { get; private set; }

        public int PlayerCount { get { return int.Parse((MenuManager.Current.Displayables["listPlayerCount"] as InlineStringList).SelectedValue); } }

        public float CameraDistance { get; set; }

        WorkItemScheduler scheduler;
        public SoundEffectsPlayer SoundPlayer { get; set; }
        InputManager input;

        public GraphicsDevice GraphicsDevice { get { return levelEditor ?? base.GraphicsDevice; } }

        public Model CharacterModel;
        public SkinnedEffect CharacterModelEffect;

        public bool NewtworkGame { get { return session.Connection != GameSession.ConnectionType.None; } }
        public string PlayerAchievementsStatus { get; set; }

        public GameBrariTro()
            : this(null)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public GameBrariTro(GraphicsDevice levelEdior)
        {
            levelEditor = levelEdior;

            graphics = new GraphicsDeviceManager(this);
            MaxPlayers = 4;

            Content.RootDirectory = "Content";

            scheduler = new WorkItemScheduler(this, 4);

            CameraDistance = InitCameraDistance;

            drawCallback = DrawLoadingScreen;
            updateCallback = UpdateLodingApp;

            ContentLoaded = false;

            client = new MulticastClient(this);

            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;
            graphics.ApplyChanges();

            perspective = Perspective.Default(graphics);
            camera = new Camera();

            if (levelEdior == null)
            {
                input = new InputManager(Services, base.Window.Handle);
                PCGamePad.input = input;
            }
        }

        private void session_GameSessionReady(GameSession ses)
        {
            if (client.Presence.Count == PlayerCount)
            {
                InitializeLevel(InitializeGame_Net);
            }
        }

        private void session_ReadinessChanged(GroupMember obj)
        {
            InitializeControllerMenu_Network();
        }

        private void session_GameInfoDownloadSuccess(GameSession session, bool success)
        {
            if (success)
            {
                MenuManager.Current.HidePopup();
                PendingNextScreen = null;
                MenuManager.Current.SetMenu("NewGame", false);
                (MenuManager.Current.Displayables["menuItemJGNext"] as MenuItem).IsEnabled = true;
            }
            else
            {
                this.session.Close();
                MenuManager.Current.ShowMessageBox("Unable to download game configuration.\nTry to join group later.", true);
            }
        }

        private void session_GameInfoChanged(string name)
        {
            switch (name)
            {
                case "Level":
                    ModelPreset inlmp;
                    try
                    {
                        inlmp = ListMaps.Options.First(mp => mp.PresetType == ModelPresetType.Level && mp.Param == session.GameInfo[name]);
                        ListMaps.SelectedValue = inlmp;
                    }
                    catch
                    {
                    }
                    break;
                case "LevelTime":
                    ListLevelTime.SelectedValue = session.GameInfo[name];
                    break;
                case "FragLimit":
                    ListKillsCount.SelectedValue = session.GameInfo[name];
                    break;
                case "LivesNumber":
                    ListLivesCount.SelectedValue = session.GameInfo[name];
                    break;
                case "PlayerCount":
                    ListPlayerCount.SelectedValue = session.GameInfo[name];

                    int plc = int.Parse(ListPlayerCount.SelectedValue);
                    if (client.Presence.Count > plc)
                    {
                        session.Close();
                        MenuManager.Current.ShowMessageBox("Selected group is full.\nTry another.", false);
                    }
                    break;
                case "GameType":
                    ListGameType.SelectedValue = session.GameInfo[name];
                    ReconfigureNewGameMenu();
                    break;
            }
        }

        private void session_CreateGameSessionSuccess(GameSession arg1, bool success)
        {
            if (success)
            {
                if (PendingNextScreen != null && PendingNextScreen != MenuManager.Current.ActualMenu)
                {
                    MenuManager.Current.HidePopup();
                    MenuManager.Current.SetMenu(PendingNextScreen, false);

                    PendingNextScreen = null;
                }
            }
            else
            {
                PendingNextScreen = null;
                MenuManager.Current.ShowMessageBox("Selected group is not empty.\nPlease choose other one.", true);
            }
        }

        private void client_InitializationFailed(Exception obj)
        {
            if(createNetGame)
                MenuManager.Current.ShowMessageBox("Connect to a Wi-Fi access point before creating a game.", true);
            else
                MenuManager.Current.ShowMessageBox("Connect to a Wi-Fi access point before joining a game group.", true);
        }

        private void Presence_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    lock (ListViewGroup)
                    {
                        foreach (GroupMember newItem in e.NewItems)
                        {
                            AddToPresenceList(newItem);
                        }
                    }
                    break;
                    
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    RecreatePresenceList(true);
                    break;
            }
            if (NewtworkGame)
            {
                this.scheduler.Schedule(new WorkItem { Callback = InitializeControllerMenu_Network }, this.scheduler.MaxPriority);
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    session.Ready = false;
                }
            }
        }

        private void client_GroupMembershipChanged(MulticastClient cl, bool status)
        {
            this.scheduler.Schedule(new WorkItem1<bool> { Arg1 = status, Callback = GroupMembershipChanged }, 1);
        }

        private void GroupMembershipChanged(bool status)
        {
            RecreatePresenceList(status);
            MenuManager.Current.Displayables["menuItemLeave"].Visible = status;
            (MenuManager.Current.Displayables["menuItemJGNext"] as MenuItem).IsEnabled = status;
            if (status)
            {
                ListViewMessages.Options.Clear();
            }
        }

        private void RecreatePresenceList(bool status)
        {
            lock (ListViewGroup)
            {
                ListViewGroup.Options.Clear();
                if (status)
                {
                    GroupMember[] groups = client.Presence.ToArray();
                    foreach (GroupMember item in groups)
                    {
                        AddToPresenceList(item);
                    }
                }
            }
        }

        private void AddToPresenceList(GroupMember item)
        {
            string nmip = string.Format("{0}. {1}  {2}", item.ID, item.Name, item.EndPoint.Address.ToString());
            if (!ListViewGroup.Options.Contains(nmip))
                ListViewGroup.Options.Add(nmip);
        }

        private void SetReadyImage(GroupMember gm, ImageItem image)
        {
            image.Texture = gm.ReadyToPlay ? ModelPresets["Controllers"].Textures[8].Texture : ModelPresets["Controllers"].Textures[7].Texture;
            image.Visible = true;
        }

        public void InitializeMatrices(float aspectRatio)
        {
            ViewMatrix = Matrix.Identity;

            CameraDistance = InitCameraDistance;
            CameraDistance = (16 / 9F) / (aspectRatio) * CameraDistance;
            ViewMatrix = Matrix.CreateLookAt(
                  new Vector3(0, 1, CameraDistance),
                  Vector3.Zero,
                  Vector3.Up);

            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.PiOver4,
                aspectRatio,
                0.1f,
                1000.0f);
        }

        public void InitializeMatrices(Matrix view, Matrix projection)
        {
            ViewMatrix = view;
            ProjectionMatrix = projection;
        }

        public void InitializeMatrices(Perspective perspective, Vector3 cameraPosition)
        {
            ViewMatrix = Matrix.CreateLookAt(
                cameraPosition,
                Vector3.Zero,
                Vector3.Up);

            ProjectionMatrix = perspective.PerspectiveFiledOfView();
        }

        public Vector2 WorldToScreenPosition(Vector3 WorldPosition)
        {
            Vector3 Pos;
            Pos = GraphicsDevice.Viewport.Project(WorldPosition, ProjectionMatrix, ViewMatrix, Matrix.Identity);
            Vector2 ScreenPos = new Vector2(Pos.X, Pos.Y);
            return ScreenPos;
        }

        public Vector3 ScreenToWorldPosition(Vector2 position)
        {
            return ScreenToWorldPosition(position, 1);
        }

        public Vector3 ScreenToWorldPosition(Vector2 position, float depth)
        {
            Vector3 nearWorldPosition = GraphicsDevice.Viewport.Unproject(new Vector3(position, depth), ProjectionMatrix, ViewMatrix, Matrix.Identity);
            return nearWorldPosition;
        }

        public void StartGame()
        {
            if(!ValidatePlayerConfiguration())
                return;
            InitializeLevel(InitializeGame_Local);            
        }

        private void InitializeLevel(WaitCallback backgroundInitializer)
        {
            foreach (AMenuItem mi in MenuManager.Current[MenuManager.Current.ActualMenu].MenuItems)
            {
                if (mi is IInlineList)
                    (mi as IInlineList).SettingsApplied();
            }

            gameInitializing = true;
            if (initializedLevel != ListMaps.SelectedValue.Param)
            {
                loadingPoints = 0;
                TargetElapsedTime = TimeSpan.FromMilliseconds(300);

                updateCallback = UpdateLodingLevel;
                drawCallback = DrawLoadingScreen;

                updateCallback(null);
                drawCallback(null);

                ThreadPool.QueueUserWorkItem(backgroundInitializer, ListMaps.SelectedValue.Param);
            }
        }

        private bool ValidatePlayerConfiguration()
        {
            bool cfgIsValid = true;

            int numberOfPlayers = PlayerCount;
            for (int i = 0; i < numberOfPlayers - 1; i++)
            {
                for (int j = i + 1; j < numberOfPlayers && cfgIsValid != false; j++)
                {
                    if (PlayerNames[i].Text == PlayerNames[j].Text || ListCharacterModels[i].SelectedIndex == ListCharacterModels[j].SelectedIndex)
                    {
                        cfgIsValid = false;
                        break;
                    }
                }
            }

            if (!cfgIsValid)
            {
                MenuManager.Current.ShowPopup("WarningPopup1");
            }

            return cfgIsValid;
        }

        public void EndGame()
        {
            MenuManager.Current.HidePopup();
            MediaPlayer.Pause();

            EndGameMenu = new EndGameScoreList(this, MenuManager.Current.Menus["EndGame"]);
            EndGameMenu.Initialize();

            initializedLevel = string.Empty;
            MenuManager.Current.SetMenu("EndGame");
            DisposeAndCleanComponents();

            for (int i = 1; i < scheduler.Workers.Length - 1; i++)
            {
                Components.Add(scheduler.Workers[i]);
            }

            MenuManager.Current.Displayables["buttonShare"].Visible = GameManager.GameOver;
            MenuManager.Current.Displayables["imageItemSocial"].Visible = GameManager.GameOver;

            if (EndGameMenu.IconsImages[0].Visible)
            {
                PlayerAchievementsStatus = string.Format("You won BrariTro's {0} {1}player game! Achievements:\n{2}",
                    ListGameType.SelectedValue,
                    NewtworkGame? "multi" : "single",
                    EndGameMenu.LabelKills[0].Text);
            }
            else
            {
                PlayerAchievementsStatus = string.Format("{0}'s BrariTro {1} {3}player game achievements:\n{2}",
                    EndGameMenu.LabelNames[0].Text,
                    ListGameType.SelectedValue,
                    EndGameMenu.LabelKills[0].Text,
                    NewtworkGame ? "multi" : "single");
            }

            session.Close();
            GoToMenu();
        }

        public void ShareAchievements()
        {
            SocialNetwork.StatusShare.Share(PlayerAchievementsStatus);
        }

        public void PauseMusic()
        {
            MediaPlayer.Pause();
        }

        public void ResumeMusic()
        {
            MediaPlayer.Resume();
        }

        private void GoToMenu()
        {
            MenuManager.Current.ResetInput();

            IsMouseVisible = true;

            updateCallback = MenuManager.Current.Update;
            drawCallback = MenuManager.Current.Draw;
        }

        bool createNetGame = false;
        public void CreateNetGame()
        {
            createNetGame = true;
            MenuManager.Current.NextMenu("NewGame");
        }

        public void CreateGame(string nextScreen)
        {
            if (createNetGame)
            {
                ApplyOptions();
                PendingNextScreen = nextScreen;
                MenuManager.Current.ShowModalMessageBox("Creating a new game session ....\r\nPatience please", false);
                session.CreateGameSession(
                    (MenuManager.Current.Displayables["listChooseGroupNewGame"] as InlineStringList).SelectedIndex,
                    TextBoxMultiplayerName.Text,
                    ListMaps.SelectedValue.Param,
                    ListPlayerCount.SelectedValue,
                    ListGameType.SelectedValue,
                    ListLivesCount.SelectedValue,
                    ListLevelTime.SelectedValue,
                    ListKillsCount.SelectedValue);
            }
            else 
            {
                ApplySettingsAndNext(nextScreen);
            }
        }
        public void PlayerReady()
        {
            if (!ValidatePlayerConfiguration())
                return;
            session.Ready = !session.Ready;
            SetReadyButton();
        }
        private void SetReadyButton()
        {
            MenuItemReady.Visible = !session.Ready;
            MenuItemReady.IsEnabled = !session.Ready;
            MenuItemCancel.Visible = session.Ready;
            MenuItemCancel.IsEnabled = session.Ready;
            PlayerNames[0].IsEnabled = !session.Ready && session.Connection == GameSession.ConnectionType.Master;
            for (int i = 0; i < MaxPlayers; i++)
            {
                ListCharacterModels[i].IsEnabled = !session.Ready;
            }
        }

        public void LeaveGame()
        {
            EndGame();
            PlayerAchievementsStatus = string.Empty;

            Button shareButton = MenuManager.Current.Displayables["buttonShare"] as Button;
            shareButton.Visible = false;
        }
        public void ApplySettings()
        {
            string[] resolution = ListChangeResolution.SelectedValue.Split(new char[] { 'x' });
            int pbbw = int.Parse(resolution[0]);
            graphics.PreferredBackBufferWidth = pbbw >= 480 ? pbbw : 480;
            pbbw = int.Parse(resolution[1]);
            graphics.PreferredBackBufferHeight = pbbw >= 480 ? pbbw : 480;
            graphics.IsFullScreen = ChboxFullscreen.IsChecked;
            graphics.SynchronizeWithVerticalRetrace = ChboxVsync.IsChecked;
            graphics.PreferMultiSampling = ChboxMultisampling.IsChecked;
            graphics.ApplyChanges();
            MenuManager.Current.Resized();
            ListChangeResolution.SettingsApplied();

            perspective = Perspective.Default(graphics);
            camera = new Camera();
        }

        public void ApplySettingsAndNext(string menu)
        {
            ApplyOptions();
            MenuManager.Current.NextMenu(menu);
        }

        public void ApplyOptions()
        {
            IEnumerable<IInlineList> inlineLists = (from mi in MenuManager.Current[MenuManager.Current.ActualMenu].MenuItems
                                                   where mi is IInlineList
                                                   select mi as IInlineList);
            foreach (var item in inlineLists)
            {
                item.SettingsApplied();
            }
        }

        public void JoinGroup()
        {
            MenuManager.Current.ShowModalMessageBox("Please wait until you are joined into game session.", false);
            InlineStringList listChooseGroup = MenuManager.Current.Displayables["listChooseGroup"] as InlineStringList;
            session.JoinGameSession(listChooseGroup.SelectedIndex, TextBoxMultiplayerName.Text);
        }

        public void FindRemoteGamepad()
        {
            InlineStringList listChooseGroup = MenuManager.Current.Displayables["listChooseGroup"] as InlineStringList;
            client.ClientName = TextBoxMultiplayerName.Text;
            client.JoinGroup(session.GetAddress(listChooseGroup.SelectedIndex), 56982);
        }

        public void LeaveGroup()
        {
            session.Close();
        }

        public void LeaveAndBack()
        {
            LeaveGroup();
            MenuManager.Current.Back();
        }

        public void ReconfigureNewGameMenu()
        {
            switch (ListGameType.SelectedValue)
            {
                case "Frag limit":
                    NewGameFrags();
                    break;
                case "Time limit":
                    NewGameTime();
                    break;
                case "Live limit":
                    NewGameLives();
                    break;
                default:
                    break;
            }
        }


        public void SwitchToLevel()
        {
            IsMouseVisible = false;            
            GameManager.Enabled = true;
            drawCallback = DrawLevel;
            updateCallback = UpdateLevel;
        }

        public void SendMessage()
        {
            Textbox messageTB = (MenuManager.Current.Displayables["textBoxMessage"] as Textbox);
            if (client.InClub && messageTB.Text != null && messageTB.Text.Length > 0)
            {
                client.SendMessage(messageTB.Text);
                messageTB.Text = string.Empty;
            }
        }

        public void Ping()
        {
            client.AddUniquePacketProcessor(client.ProcessPing);
        }

        public void PingTest()
        {
            client.PingTest();
        }

        public void UploadLog()
        {
            try
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("pingtest.log", FileMode.Open))
                {
                    client.UploadFile(iso, "pingtest.log");
                }
            }
            catch(Exception ex)
            {
                MenuManager.Current.ShowMessageBox(string.Format("Upload failed\r\n{0}\r\n{1}", ex.GetType().Name, ex.Message), true);
            }
        }

        private void InitializeGame_End(string levelPath)
        {
            int i;
            for (i = 0; i < ActualLevel.Config.Particles.Count; i++)
            {
                if (ActualLevel.Config.Particles[i].DrawOrder == DrawPosition.AfterCharacters)
                {
                    ParticleEffect pEff = new ParticleEffect(this, ActualLevel.Config.Particles[i].Position, ActualLevel.Config.Particles[i].Deserialize());
                    Components.Add(pEff);
                }
            }
            if (3 < scheduler.Workers.Length - 1) // worker #0 was not scheduled
                Components.Add(scheduler.Workers[3]);

            GameType gametype = GameType.Frags;
            PositionFactors criteria = PositionFactors.Kills;
            int fragCount = 99 + 0;
            int livesCount = 99 + 0;
            int seconds = 5;
            Console.WriteLine(" game type selected : " + ListGameType.SelectedValue);
            switch (ListGameType.SelectedValue)
            {
                case "Frag limit":
                    gametype = GameType.Frags;
                    fragCount = int.Parse(ListKillsCount.SelectedValue);
                    break;
                case "Time limit":
                    gametype = GameType.Time;
                    seconds = int.Parse("" + ListLevelTime.SelectedValue[0] + ListLevelTime.SelectedValue[1]);
                    break;
                case "Live limit":
                    gametype = GameType.Lives;
                    criteria = PositionFactors.Lives;
                    livesCount = int.Parse("" + ListLivesCount.SelectedValue);
                    break;
            }

            if (Hud == null)
            {
                Hud = new HUD(this, MenuManager.Current.Menus["HUD"]);
            }
            GameManager = new GameStateManager(this, gametype, criteria, new TimeSpan(0, 0, seconds, 0), fragCount, livesCount);
            Components.Add(GameManager);

            // Laud uue A/A konfiguratsiooni,
            // kui mapi loades ei ole vaadet määratud.
            if (ActualLevel.Config.ViewConfig == null)
            {
                ActualLevel.Config.ViewConfig = new CameraAndPerspective();
                if (DynamicCamera)
                {
                    ActualLevel.Config.ViewConfig.CameraConfig.Position.Z -=
                        ActualLevel.Config.ViewConfig.CameraConfig.Position.Z / 20.0F;
                }
            }
            if (DynamicCamera)
            {
                // Lae A/A vaadatavas mapis
                InitializeMatrices(ActualLevel.Config.ViewConfig.CameraConfig.CameraLookAt(), ActualLevel.Config.ViewConfig.PerspectiveConfig.PerspectiveFiledOfView());
            }
            Components.Add(Hud);

            if (BrariTroSettings.Current.StartBackgroundMusic)
            {
                if (ActualLevel.Config.MusicPath != null && ActualLevel.Config.MusicPath != string.Empty)
                {
                    MusicPlayer.Play(Content, ActualLevel.Config.MusicPath, true);
                }
                else if (MediaPlayer.State == MediaState.Stopped)
                {
                    MusicPlayer.Repeating = false;
                    MusicPlayer.PlayLibrary();
                }
                else if (MediaPlayer.State == MediaState.Paused)
                {
                    MediaPlayer.Resume();
                }
            }

            initializedLevel = levelPath;
        }

        private void InitializeGame_Begin(string levelPath)
        {
            gameInitializing = true;
            initializedLevel = string.Empty;

            if (characters != null)
            {
                foreach (var item in characters.Values)
                {
                    item.Dispose();
                }

                foreach (var item in players.Values)
                {
                    item.Dispose();
                }
            }

            DisposeAndCleanComponents();

            characters = new Dictionary<string, PlayableCharacter>(MaxPlayers);
            players = new Dictionary<string, APlayer>(MaxPlayers);

            PhysicsWorld = new World(new Vector2(0, -10f));

            InitializeMatrices((float)GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height);

            ActualLevel = LevelConfig.LoadLevel(levelPath, this);
            Components.Add(ActualLevel);

            LoadAndConfigureCharacter();

            int i;
            for (i = 0; i < ActualLevel.Config.Particles.Count; i++)
            {
                if (ActualLevel.Config.Particles[i].DrawOrder == DrawPosition.BeforeCharacters)
                {
                    ParticleEffect pEff = new ParticleEffect(this, ActualLevel.Config.Particles[i].Position, ActualLevel.Config.Particles[i].Deserialize());
                    Components.Add(pEff);
                }
            }
            if (2 < scheduler.Workers.Length - 1) // worker #0 was not scheduled
                Components.Add(scheduler.Workers[2]);
        }

        private void InitializeGame_Net(object levelPath)
        {
            session.Hold();

            InitializeGame_Begin(levelPath.ToString());

            var remote = from itm in client.Presence
                         where itm.ReadyToPlay
                         orderby itm.ID
                         select itm;

            for (int i = 0; i < PlayerCount; ++i)
            {
                string name = PlayerNames[i].Text; ;
                string chPreset = ListCharacterModels[i].SelectedValue.ModelName;

                int playerNumber = 0;
                byte sessionNumber = 0;
                foreach (var itm in remote)
                {
                    if (itm.Name == name)
                    {
                        sessionNumber = itm.ID;
                        break;
                    }
                    playerNumber++;
                }

                var character = new PlayableCharacter(this, ActualLevel.Config.Respawns[playerNumber], name, chPreset, i == 0);
                character.SessionID = sessionNumber;
                APlayer player;
                if (i == 0)
                {
                    if (GamePad.GetState(PlayerIndex.One).IsConnected)
                    {
                        player = new LocalXboxPlayer(name, i);
                    }
                    else
                    {
                        player = new LocalKeyboardPlayer(name, i);
                    }
                    player = new NetMasterPlayer(name, sessionNumber, player, client, character);
                }
                else
                {
                    player = new NetPlayer(name, sessionNumber, new DummyPlayer(name), client, character);
                }

                characters.Add(name, character);
                Components.Add(character);

                players.Add(name, player);
                character.Actions = new ActionsController(character, player);
            }

            multiplayer = new MultiplayerController(this, client, session);
            Components.Add(multiplayer);

            InitializeGame_End(levelPath.ToString());
        }

        private void InitializeGame_Local(object levelPath)
        {
            InitializeGame_Begin(levelPath.ToString());

            int j = 0;
            int rg = 0;

            // Personaalsed nuppkontrollerid
            var remote = (from itm in client.Presence
                          where itm.ID != client.MyID && itm.Name.ToLowerInvariant().Contains("gamepad")
                          select itm).ToArray();

            for (int i = 0; i < PlayerCount; ++i)
            {
                string name = PlayerNames[i].Text;
                string chPreset = ListCharacterModels[i].SelectedValue.ModelName;
                APlayer player;
                PlayableCharacter character;

#if WINDOWS_PHONE
                InitializeCharacterWP7(name, chPreset, i, touchController, out character, out player);
#else
                InitializeCharacterWin32(name, chPreset, i, remote, ref j, ref rg, out character, out player);
#endif

                characters.Add(name, character);
                Components.Add(character);

                players.Add(name, player);

                character.Actions = new ActionsController(character, player);
            }
#if WINDOWS_PHONE
            Components.Add(touchController);
            Components.Add(new TouchGamePadDisplay(this, Content, touchController));
#endif
            InitializeGame_End(levelPath.ToString());
        }

        private void DisposeAndCleanComponents()
        {
            while (Components.Count > 0)
            {
                GameComponent gc = Components[0] as GameComponent;
                gc.Dispose();
                Components.Remove(gc);
            }

            if (multiplayer != null)
            {
                multiplayer.Dispose();
                multiplayer = null;
            }
        }

        private void InitializeCharacterWin32(string name, string chPreset, int i, GroupMember[] remote, ref int j, ref int rg, out PlayableCharacter character, out APlayer player)
        {
            character = new PlayableCharacter(this, ActualLevel.Config.Respawns[i], name, chPreset);

            if (input.GetGamePad(ExtendedPlayerIndex.Five + i).IsAttached)
            {
                player = new LocalPCGamePadPlayer(name, ExtendedPlayerIndex.Five + i);
            }
            else if (remote.Length > rg)
            {
                player = new RemotePhonePlayer(name, remote[rg].ID, client);
                ++rg;
            }
            else if ((MenuManager.Current.Displayables["CheckBoxAI" + i] as Checkbox).IsChecked)
            {
                Waypoints waypointsPath = null;
                if (ActualLevel.Config.WaypointsPath != null)
                {
                    waypointsPath = new Waypoints(ActualLevel.Config.WaypointsPath);
                    player = new AIPlayer(name, waypointsPath, character);
                }
                else
                {
                    player = new DummyPlayer(name);
                }
            }
            else if (GamePad.GetState((PlayerIndex)j).IsConnected)
            {
                player = new LocalXboxPlayer(name, j++);
            }
            else
            {
                player = new LocalKeyboardPlayer(name, j++);
            }
        }

        private void InitializeCharacterWP7(string name, string chPreset, int index, TouchController touchController, out PlayableCharacter character, out APlayer player)
        {
            character = new PlayableCharacter(this, ActualLevel.Config.Respawns[index], name, chPreset, index == 0);
            if (character.IsLocal)
            {
                player = new LocalTouchPlayer(name, touchController);
            }
            else if (ActualLevel.Config.WaypointsPath != null)
            {
                Waypoints waypointsPath = new Waypoints(ActualLevel.Config.WaypointsPath);
                player = new AIPlayer(name, waypointsPath, character);
            }
            else
            {
                player = new DummyPlayer(name);
            }
        }

        #region Character model for level rendering

        public void LoadAndConfigureCharacter()
        {
            CharacterModel = Content.Load<Model>(@"characters\default\character");

            CharacterModelEffect = new SkinnedEffect(GraphicsDevice);
            CharacterModelEffect.DiffuseColor = new Vector3(1f, 1f, 1f);
            CharacterModelEffect.EnableDefaultLighting();

            CharacterModelEffect.PreferPerPixelLighting = true;

            CharacterModelEffect.DirectionalLight0.DiffuseColor = new Vector3(.2f, .2f, .2f);
            CharacterModelEffect.DirectionalLight0.Direction = new Vector3(-5, 10, -10);

            CharacterModelEffect.AmbientLightColor = new Vector3(.9f, .9f, .9f);
            
            CharacterModelEffect.Projection = ProjectionMatrix;
            CharacterModelEffect.View = ViewMatrix;

            ChangeEffect.ReplaceEffectsUsedByModel(CharacterModel, CharacterModelEffect);
        }
        #endregion

        #region Menu Item events and initialization

        private void InitializeMenuItems()
        {
            ChboxFullscreen = MenuManager.Current.Displayables["checkBoxFullscreen"] as Checkbox;
            ChboxVsync = MenuManager.Current.Displayables["checkBoxVsync"] as Checkbox;
            ChboxMultisampling = MenuManager.Current.Displayables["checkBoxMultisampling"] as Checkbox;
            ListChangeResolution = MenuManager.Current.Displayables["listChangeResolution"] as InlineStringList;
            TextBoxMultiplayerName = MenuManager.Current.Displayables["textBoxMultiplayerName"] as Textbox;
            MenuItemReady = MenuManager.Current.Displayables["menuItemReady"] as MenuItem;
            MenuItemCancel = MenuManager.Current.Displayables["menuItemCancel"] as MenuItem;
            ChboxCamera = MenuManager.Current.Displayables["checkBoxCamera"] as Checkbox;
            ChboxCamera.CheckedChanged += new Action<Checkbox>(ChboxCamera_CheckedChanged);
            ListLevelTime = MenuManager.Current.Displayables["listLevelTime"] as InlineStringList;
            ListGameType = MenuManager.Current.Displayables["listGameType"] as InlineStringList;
            ListKillsCount = MenuManager.Current.Displayables["listKillsCount"] as InlineStringList;
            ListLivesCount = MenuManager.Current.Displayables["listLivesCount"] as InlineStringList;
            LabelKillsCount = MenuManager.Current.Displayables["labelKillsCount"] as Label;
            LabelLivesCount = MenuManager.Current.Displayables["labelLivesCount"] as Label;
            LabelLevelTime = MenuManager.Current.Displayables["labelLevelTime"] as Label;

            ListViewGroup = MenuManager.Current.Displayables["ListViewGroup"] as ListView;
            ListViewMessages = MenuManager.Current.Displayables["ListViewMessages"] as ListView;
            
            ListMaps = MenuManager.Current.Displayables["listMaps"] as InlineTextureList;
            ListMaps.Options = (from mp in ModelPresets 
                               where mp.PresetType == ModelPresetType.Level 
                               select mp).ToList();

            ListCharacterModels = new InlineTextureList[MaxPlayers];
            PlayerNames = new Textbox[MaxPlayers];
            AIStatuses = new Checkbox[MaxPlayers];
            for (int i = 0; i < PlayerNames.Length; i++)
            {
                PlayerNames[i] = MenuManager.Current.Displayables["textBoxPlayer" + (i + 1)] as Textbox;
                AIStatuses[i] = MenuManager.Current.Displayables["CheckBoxAI" + i] as Checkbox;
                AIStatuses[i].CheckedChanged += new Action<Checkbox>(AIStatus_CheckedChanged);
            }
            ControllerImages = (from item in MenuManager.Current["ChoosePlayer"].InactiveItems
                                where item.Name.StartsWith("Controller") && item is ImageItem
                                select item as ImageItem).ToArray();

            ListCharacterModels[0] = MenuManager.Current.Displayables["listCharacter1"] as InlineTextureList;
            ListCharacterModels[0].Options = (from mp in ModelPresets
                                              where mp.PresetType == ModelPresetType.Character
                                              select mp).ToList();

            ListCharacterModels[1] = MenuManager.Current.Displayables["listCharacter2"] as InlineTextureList;
            ListCharacterModels[1].Options = ListCharacterModels[0].Options;
            ListCharacterModels[2] = MenuManager.Current.Displayables["listCharacter3"] as InlineTextureList;
            ListCharacterModels[2].Options = ListCharacterModels[0].Options;
            ListCharacterModels[3] = MenuManager.Current.Displayables["listCharacter4"] as InlineTextureList;
            ListCharacterModels[3].Options = ListCharacterModels[0].Options;

            ListPlayerCount = MenuManager.Current.Displayables["listPlayerCount"] as InlineStringList;
            MenuItemPause = MenuManager.Current.Displayables["miPause"] as MenuItem;
            MenuItemResume = MenuManager.Current.Displayables["miResume"] as MenuItem;
            LabelNowPlaying = MenuManager.Current.Displayables["labelNowPlaying"] as Label;

            (MenuManager.Current.Displayables["checkBoxSoundEffects"] as Checkbox).CheckedChanged += new Action<Checkbox>(SoundEffects_CheckChanged);
            (MenuManager.Current.Displayables["checkBoxTouch"] as Checkbox).CheckedChanged += new Action<Checkbox>(TouchController_CheckedChanged);
            (MenuManager.Current.Displayables["checkBoxMusicPlayer"] as Checkbox).CheckedChanged += new Action<Checkbox>(
                delegate(Checkbox chbox) 
                { 
                    BrariTroSettings.Current.StartBackgroundMusic = chbox.IsChecked;
                    if (MediaPlayer.State == MediaState.Playing && !BrariTroSettings.Current.StartBackgroundMusic)
                        MediaPlayer.Stop();
                });
        }

        private void AIStatus_CheckedChanged(Checkbox obj)
        {
            int playerNumber = int.Parse(obj.Name.Substring(obj.Name.Length - 1));
        }

        private void TouchController_CheckedChanged(Checkbox chBox)
        {
            if (touchController != null)
                touchController.UseArrows = chBox.IsChecked;
        }

        private void SoundEffects_CheckChanged(Checkbox chBox)
        {
            SoundPlayer.Muted = !chBox.IsChecked;
        }

        private void ChboxCamera_CheckedChanged(Checkbox chBox)
        {
            if (chBox.IsChecked && ActualLevel != null)
            {
                ActualLevel.Config.ViewConfig = new CameraAndPerspective();
                ActualLevel.Config.ViewConfig.CameraConfig.Position.Z -=
                    ActualLevel.Config.ViewConfig.CameraConfig.Position.Z / 20.0F;
                InitializeMatrices(ActualLevel.Config.ViewConfig.CameraConfig.CameraLookAt(), ActualLevel.Config.ViewConfig.PerspectiveConfig.PerspectiveFiledOfView());
            }
            else
            {
                InitializeMatrices((float)graphics.PreferredBackBufferWidth / (float)graphics.PreferredBackBufferHeight);
            }
        }

        private void LoadSettings()
        {
            ChboxFullscreen.IsChecked = BrariTroSettings.Current.Fullscreen;
            ChboxVsync.IsChecked = BrariTroSettings.Current.Vsync;
            ChboxMultisampling.IsChecked = BrariTroSettings.Current.Multisampling;
            ListChangeResolution.SelectedValue = string.Format("{0}x{1}", BrariTroSettings.Current.PrefferedWidth, BrariTroSettings.Current.PrefferedHeight);
            for (int i = 0; i < BrariTroSettings.Current.PlayerNames.Length; i++)
            {
                PlayerNames[i].Text = BrariTroSettings.Current.PlayerNames[i];
            }
            TextBoxMultiplayerName.Text = BrariTroSettings.Current.GroupName;
            (MenuManager.Current.Displayables["checkBoxSoundEffects"] as Checkbox).IsChecked = BrariTroSettings.Current.PlaySoundEffects;
            (MenuManager.Current.Displayables["checkBoxTouch"] as Checkbox).IsChecked = BrariTroSettings.Current.ArrowController;
            ChboxCamera.IsChecked = BrariTroSettings.Current.DynamicCamera;
            (MenuManager.Current.Displayables["checkBoxMusicPlayer"] as Checkbox).IsChecked = BrariTroSettings.Current.StartBackgroundMusic;
            SoundPlayer.Muted = !BrariTroSettings.Current.PlaySoundEffects;
        }

        private void SaveSettings()
        {
            BrariTroSettings.Current.Fullscreen = ChboxFullscreen.IsChecked;
            BrariTroSettings.Current.Vsync = ChboxVsync.IsChecked;
            BrariTroSettings.Current.Multisampling = ChboxMultisampling.IsChecked;
            BrariTroSettings.Current.DynamicCamera = ChboxCamera.IsChecked;
            BrariTroSettings.Current.GroupName = TextBoxMultiplayerName.Text;
            BrariTroSettings.Current.PlaySoundEffects = (MenuManager.Current.Displayables["checkBoxSoundEffects"] as Checkbox).IsChecked;
            BrariTroSettings.Current.ArrowController = (MenuManager.Current.Displayables["checkBoxTouch"] as Checkbox).IsChecked;
            for (int i = 0; i < BrariTroSettings.Current.PlayerNames.Length; i++)
            {
                BrariTroSettings.Current.PlayerNames[i] = PlayerNames[i].Text;
            }
            try
            {
                string[] resolution = ListChangeResolution.SelectedValue.Split(new char[] { 'x' });
                BrariTroSettings.Current.PrefferedWidth = int.Parse(resolution[0]);
                BrariTroSettings.Current.PrefferedHeight = int.Parse(resolution[1]);
            }
            catch { }
            BrariTroSettings.Current.Save();
        }
        private void NewGame_MenuDeactivated(object sender, EventArgs e)
        {
            createNetGame = false;
        }

        private void NewGameFrags()
        {
            LabelLevelTime.Visible = false;
            LabelLivesCount.Visible = false;
            LabelKillsCount.Visible = true;
            ListLevelTime.Visible = false;
            ListLevelTime.IsEnabled = false;
            ListLivesCount.Visible = false;
            ListLivesCount.IsEnabled = false;
            ListKillsCount.Visible = true;
            ListKillsCount.IsEnabled = true;
        }

        private void NewGameTime()
        {
            LabelLevelTime.Visible = true;
            LabelLivesCount.Visible = false;
            LabelKillsCount.Visible = false;
            ListLevelTime.Visible = true;
            ListLevelTime.IsEnabled = true;
            ListLivesCount.Visible = false;
            ListLivesCount.IsEnabled = false;
            ListKillsCount.Visible = false;
            ListKillsCount.IsEnabled = false;
        }

        private void NewGameLives()
        {
            LabelLevelTime.Visible = false;
            LabelLivesCount.Visible = true;
            LabelKillsCount.Visible = false;
            ListLevelTime.Visible = false;
            ListLevelTime.IsEnabled = false;
            ListLivesCount.Visible = true;
            ListLivesCount.IsEnabled = true;
            ListKillsCount.Visible = false;
            ListKillsCount.IsEnabled = false;
        }
        #endregion

        protected override void OnExiting(object sender, EventArgs args)
        {
            try
            {
                SaveSettings();
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} {1}\n{2}", ex.GetType().Name,ex.Message, ex.StackTrace);
            }
            MusicPlayer.Dispose();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            Window.Title = "BrariTro";
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            TargetElapsedTime = TimeSpan.FromMilliseconds(400);
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            loading = Content.Load<Texture2D>(@"menu\loading");
            loadingProgressPoint = Content.Load<Texture2D>(@"menu\progressPoint");

            if (!ContentLoaded)
            {
                ThreadPool.QueueUserWorkItem(InitializeApp);
            }
        }

        private void InitializeApp(object asyncArg)
        {
            session = new GameSession(client, this);
            session.CreateGameSessionSuccess += new Action<GameSession, bool>(session_CreateGameSessionSuccess);
            session.GameInfoDownloadSuccess += new Action<GameSession, bool>(session_GameInfoDownloadSuccess);
            session.GameInfoChanged += new Action<string>(session_GameInfoChanged);
            session.ReadinessChanged += new Action<GroupMember>(session_ReadinessChanged);
            session.GameSessionReady += new Action<GameSession>(session_GameSessionReady);
            
            client.AddPacketProcessor(ProcessMessage);
            client.GroupMembershipChanged += new Action<MulticastClient, bool>(client_GroupMembershipChanged);
            client.Presence.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Presence_CollectionChanged);
            client.InitializationFailed += new Action<Exception>(client_InitializationFailed);

            MusicPlayer.Interrupted = false;

            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
            MediaPlayer.ActiveSongChanged += new EventHandler<EventArgs>(MediaPlayer_ActiveSongChanged);

            fileRender = new RenderTarget2D(
                GraphicsDevice,
                GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8,
                0,
                RenderTargetUsage.DiscardContents);

            ModelPresets = ModelCollector.Load(Content);
            Defaults.Defaults.Deploy();

            MenuManager.Load("Menu\\MenuManager.xml", this, GraphicsDevice, SpriteBatch, Content);
            MenuManager.Current.Menus["ChoosePlayer"].MenuActivated += new EventHandler(MenuChoosePlayer_Activated);
            MenuManager.Current["ChoosePlayer"].MenuItemDeactivated += new Action<AMenuItem>(ChoosePlayer_MenuItemDeactivated);
            MenuManager.Current.Menus["NewGame"].MenuActivated += new EventHandler(MenuNewGame_Activated);
            MenuManager.Current["NewGame"].MenuDeactivated += new EventHandler(NewGame_MenuDeactivated);

            InitializeMenuItems();
            InitializeControllerMenu_Local();

            AnimData = new Animations(Content);
            SoundEffectsData = new SoundEffectsCollection(Content);
            SoundPlayer = new SoundEffectsPlayer(SoundEffectsData, new Vector3(0, 0, CameraDistance));

            PlayerAchievementsStatus = string.Empty;
            for (int i = 1; i < scheduler.Workers.Length - 1; i++)
            {
                Components.Add(scheduler.Workers[i]);
            }
            LoadSettings();
#if WINDOWS_PHONE
            touchController = new TouchController(this) { UseArrows = BrariTroSettings.Current.ArrowController };
#endif
            ContentLoaded = true;
        }

        private void MediaPlayer_ActiveSongChanged(object sender, EventArgs e)
        {
            try
            {
                LabelNowPlaying.Text = string.Format("{0} - {1}", MediaPlayer.Queue.ActiveSong.Name, MediaPlayer.Queue.ActiveSong.Artist);
            }
            catch { }
        }

        private void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            MenuItemPause.IsEnabled = MenuItemPause.Visible = (MediaPlayer.State == MediaState.Playing);
            MenuItemResume.IsEnabled = MenuItemResume.Visible = !(MediaPlayer.State == MediaState.Playing);
        }

        private void ChoosePlayer_MenuItemDeactivated(AMenuItem obj)
        {
            if (session.Connection == GameSession.ConnectionType.Master)
            {
                Textbox tbox = obj as Textbox;
                if (tbox == PlayerNames[0])
                {
                    client.ClientName = tbox.Text;
                    session.Ready = false;
                    client.SendPresenceRequest();
                }
            }
        }

        private void MenuNewGame_Activated(object sender, EventArgs e)
        {
            ReconfigureNewGameMenu();
			Menu newGame = MenuManager.Current["NewGame"];
			foreach (var item in newGame.MenuItems)
            {
                item.IsEnabled = session.Connection != GameSession.ConnectionType.Slave 
                    || item is Button || item is MenuItem;
            }
            newGame.SelectedItem = ListMaps.IsEnabled ? 0 : 2;
            
			(from mi in newGame.MenuItems where mi.Name == "menuItemCreateGame" select mi).First().Visible = session.Connection != GameSession.ConnectionType.Slave;
			(from mi in newGame.MenuItems where mi.Name == "chooseFromNewGame" select mi).First().Visible = session.Connection == GameSession.ConnectionType.Slave;
			(from mi in newGame.MenuItems where mi.Name == "listChooseGroupNewGame" select mi).First().Visible = createNetGame || session.Connection == GameSession.ConnectionType.Master;
            MenuItem miBack = (from mi in newGame.MenuItems where mi.Name == "newGameMenuBack" select mi).First() as MenuItem;
            if (session.Connection == GameSession.ConnectionType.Master)
            {
                miBack.Action = new MenuItemAction() { Method = "LeaveAndBack", Target = "Game" };
            }
            else
            {
                miBack.Action = new MenuItemAction() { Method = "Back", Target = "Manager" };
            }
        }

        private void MenuChoosePlayer_Activated(object sender, EventArgs e)
        {
			MenuManager.Current["ChoosePlayer"].SelectedItem = 0;
            MenuManager.Current.Displayables["startNewGame"].Visible = !NewtworkGame;
            
            if (NewtworkGame)
            {
                InitializeControllerMenu_Network();
            }
            else
            {
                InitializeControllerMenu_Local();
            }
        }

        private void DrawLoadingScreen(GameTime gt)
        {
            GraphicsDevice.Clear(Color.Black);
            if (loading != null)
            {
                SpriteBatch.Begin();
                Rectangle loadingImageBorder = new Rectangle(
                    graphics.PreferredBackBufferWidth / 2 - loading.Width / 2,
                    graphics.PreferredBackBufferHeight / 2 - loading.Height / 2,
                    loading.Width, loading.Height);
                SpriteBatch.Draw(loading, loadingImageBorder, Color.Wheat);
                for (int i = 0; i < loadingPoints / 2; i++)
                {
                    SpriteBatch.Draw(loadingProgressPoint,
                        new Rectangle(loadingImageBorder.X + i * (loadingProgressPoint.Width + (5)), loadingImageBorder.Bottom, loadingProgressPoint.Width, loadingProgressPoint.Height),
                        new Color(200, 200, 200));
                }
                SpriteBatch.End();
            }
        }

        private void DrawLevel(GameTime gt)
        {
            base.Draw(gt);
        }

        private void UpdateLodingApp(GameTime gt)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                Exit();
                return;
            }
            if (ContentLoaded)
            {
                TargetElapsedTime = TimeSpan.FromTicks(333333);
                ApplySettings();
                GoToMenu();
                updateCallback(gt);
            }
            loadingPoints++;
            if (loadingPoints > 14)
            {
                loadingPoints = 0;
            }
        }

        private void UpdateLodingLevel(GameTime gt)
        {
            if (initializedLevel == ListMaps.SelectedValue.Param && gameInitializing)
            {
                gameInitializing = false;
                MenuManager.Current.SetMenu("GamePaused");
                TargetElapsedTime = TimeSpan.FromTicks(333333);
                SwitchToLevel();
                updateCallback(gt);
                return;
            }
            loadingPoints++;
            if (loadingPoints > 16)
            {
                loadingPoints = 0;
            }
        }
        private void UpdateLevel(GameTime gameTime)
        {
            if (keyboardState.IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                GameManager.Enabled = false;
                GoToMenu();
                updateCallback(gameTime);
                return;
            }

            foreach (APlayer item in players.Values)
            {
                item.Update();
            }
            PhysicsWorld.Step((float)TargetElapsedTime.TotalSeconds);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            scheduler.Workers[0].Update(gameTime);
            input.Update();

            keyboardState = Keyboard.GetState();
            if (keyboardState.IsKeyDown(Keys.F4))
            {
                GraphicsDevice.SetRenderTarget(fileRender);
                doScreenshot = true;
            }

            updateCallback(gameTime);

            // while a level loads on a pool thread, its components are not updated
            if (updateCallback != UpdateLodingLevel)
                base.Update(gameTime);

            scheduler.Workers[scheduler.Workers.Length-1].Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            drawCallback(gameTime);
            if (doScreenshot)
            {
                GraphicsDevice.SetRenderTarget(null);
                string fileName = string.Format("screenshot_{0:yyyy-MM-dd_HH-mm-ss}.png", DateTime.Now);
                using (System.IO.Stream fileioStream = System.IO.File.OpenWrite(fileName))
                {
                    fileRender.SaveAsPng(fileioStream, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
                }
                doScreenshot = false;
            }
        }

        public void InitializeControllerMenu_Network()
        {
            try
            {
                SetReadyImage(client.GetMemberLocked(client.MyID), ControllerImages[0]);
            }
            catch
            {
                return;
            }
            PlayerNames[0].Text = client.ClientName;
            PlayerNames[0].IsEnabled = session.Connection != GameSession.ConnectionType.Slave && !session.Ready;
            AIStatuses[0].Visible = false;

            int i = 1;
            lock (client.SyncRoot)
            {
                foreach (var item in client.Presence)
                {
                    if (client.MyID != item.ID && i < PlayerCount)
                    {
                        PlayerNames[i].Text = item.Name;
                        PlayerNames[i].IsEnabled = false;
                        PlayerNames[i].Visible = true;
                        AIStatuses[i].Visible = false;
                        ListCharacterModels[i].Visible = true;
                        ListCharacterModels[i].IsEnabled = !session.Ready;

                        SetReadyImage(item, ControllerImages[i]);
                        ++i;
                    }
                }
            }
            for (; i < MaxPlayers; i++)
            {
                AIStatuses[i].Visible = false;
                PlayerNames[i].Visible = false;
                ListCharacterModels[i].Visible = false;
                ControllerImages[i].Visible = false;
            }
            MenuManager.Current.Displayables["colorRectPLayer0"].Visible = false;
            SetReadyButton();
        }

        protected void InitializeControllerMenu_Local()
        {
            MenuItemReady.Visible = false;
            MenuItemReady.IsEnabled = false;
            MenuItemCancel.Visible = false;
            MenuItemCancel.IsEnabled = false;

            MenuManager.Current.Displayables["listChooseGroupNewGame"].Visible = false;

            for (int i = 0; i < PlayerCount; i++)
            {
                ListCharacterModels[i].Visible = true;
                ListCharacterModels[i].IsEnabled = true;
                PlayerNames[i].Visible = true;
                PlayerNames[i].IsEnabled = true;
                AIStatuses[i].Visible = true;
            }
            for (int i = PlayerCount; i < MaxPlayers; i++)
            {
                ListCharacterModels[i].Visible = false;
                PlayerNames[i].Visible = false;
                AIStatuses[i].Visible = false;
            }

            int j = 0;
            int rg = 0;
            // Personaalsed nuppkontrollerid
            var remote = from itm in client.Presence
                         where itm.ID != client.MyID && itm.Name.ToLowerInvariant().Contains("gamepad")
                         select itm;

            ModelPreset controllers = ModelPresets["Controllers"];
            int i2 = 0;
            for (; i2 < PlayerCount; i2++)
            {
                ControllerImages[i2].Visible = true;
                if (input.GetGamePad(ExtendedPlayerIndex.Five + i2).IsAttached)
                {
                    ControllerImages[i2].Texture = controllers["GamepadPC"].Texture;
                }
                else if (remote.Count() > rg)
                {
                    ControllerImages[i2].Texture = controllers["WP7"].Texture;
                    rg++;
                }
                else
                {
                    if (GamePad.GetState((PlayerIndex)j).IsConnected)
                    {
                        ControllerImages[i2].Texture = controllers["GamepadXBOX"].Texture;
                    }
                    else
                    {
                        try
                        {
                            ControllerImages[i2].Texture = controllers["Keyboard" + (j + 1)].Texture;
                        }
                        catch
                        {
                            ControllerImages[i2].Texture = controllers["Keyboard"].Texture;
                        }
                    }
                    j++;
                }
            }
            for (; i2 < MaxPlayers; i2++)
            {
                ControllerImages[i2].Visible = false;
            }
            MenuManager.Current.Displayables["colorRectPLayer0"].Visible = true;
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
            try
            {
                MenuManager.Current.Dispose();
                if (input != null)
                    input.Dispose();
            }
            catch
            { 
            }
        }

        private bool ProcessMessage(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.Message)
            {
                try
                {
                    GroupMember sender = client.GetSender(packet);
                    string senderName = sender.Name;
                    if (senderName.Length > 10)
                    {
                        senderName = senderName.Substring(0, 8) + "...";
                    }
                    ListViewMessages.Options.Add(
                        string.Format(
                            "{0}> {1}",
                            senderName,
                            packet.GetText(6, packet.ContentSize)));
                    ListViewMessages.TraverseItems(ListViewMessages.Options.Count - 1 - ListViewMessages.SelectedIndex);
                    return true;
                }
                catch { }
            }
            return false;
        }

        private MultiplayerController multiplayer;

        public void DrawComponents()
        {
            try
            {
                GameTime gameTime = new GameTime();
                var drawables = from c in Components
                                where c is DrawableGameComponent
                                select c as DrawableGameComponent;
                foreach (DrawableGameComponent dgc in drawables)
                {
                    dgc.Draw(gameTime);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        public void LoadComponents(ContentManager content, Type filter)
        {
            try
            {
                FieldInfo[] fields = typeof(Game).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo content_Field = fields.Single((f) => f.Name == "_content");
                content_Field.SetValue(this, content);

                var content_LoadContentMethod = filter.GetMethod("LoadContent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                var drawables = from c in Components
                                where ((c.GetType() == filter || c.GetType().IsSubclassOf(filter)) && !c.GetType().IsSubclassOf(typeof(ParticleSystem)))
                                select c as DrawableGameComponent;

                foreach (DrawableGameComponent dgc in drawables)
                {
                    content_LoadContentMethod.Invoke(dgc, null);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        public void InjectAndInitMenu(Level actualLevel, ModelCollector mc)
        {
            ActualLevel = actualLevel;
            ModelPresets = mc;
            InitializeMenuItems();
        }
    }
}
