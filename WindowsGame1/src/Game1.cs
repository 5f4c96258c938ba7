using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using WindowsGame1.Klassid;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WindowsGame1
{
    /// <summary>
    /// Game class that runs menus, single-player play and the two-player network mode from one
    /// Update/Draw loop; the network threads share its fields with the game loop.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public enum State
        {
            MainMenu, Pause, Gameover, Playing, Options, Multiplayer, MultiplayerWaitPlayer, MultiplayerJoin, MultiplayerReady, MultiplayerPlaying
        };
        /// <summary>
        /// Index into blockColors (0 to 6) for the falling block; static so code outside this class
        /// can set it when a new block is picked.
        /// </summary>
        public static int currentBlockColor = 0;
        public static int nextBlockColor = 0;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        int lines = 0, score = 0;

        /// <summary>
        /// Filled by newGame in step with hiscore_scores; Array.Sort there keeps the two arrays
        /// paired by index.
        /// </summary>
        private string[] hiscore_names;
        private int[] hiscore_scores;

        private string text = "00:00";

        double scoreMid;

        Texture2D boardBackground,
            boardGrid,
            boardNext,
            pauseBg,
            cheatLine,
            statsBg,
            hiscoreBg,
            blockGray;
        Texture2D[] blockColors = new Texture2D[7];

        SpriteFont font, fontBig, fontSmall;

        // Game options
        public static State gameState;
        /// <summary>
        /// Signal from the network threads to the game loop. MainMenu asks Update to restore the
        /// window and return to the main menu. Multiplayer is used as the "nothing pending" value.
        /// </summary>
        State newGameState = State.Multiplayer;
        /// <summary>
        /// 0 = song not started, 1 = playing, 2 = paused by the Pause state.
        /// </summary>
        int musicState = 0;
        string scoreLimitString;
        /// <summary>
        /// Option values read from options.xml. showCheatLine, music and sfx act as on/off flags
        /// where 1 means on. A scoreLimit of 0 turns level-ups off.
        /// </summary>
        public static int scoreLimit, showCheatLine, level, music, sfx;
        string gameInfoText = "";
        /// <summary>
        /// gameInfoY starts at 228 and creeps up to 120 while gameInfoTextAlpha fades, so the info
        /// text floats upward and fades out.
        /// </summary>
        int gameInfoTextAlpha = 0,
            gameInfoY = 228;

        // Areas
        bool didBlockMove = false;
        /// <summary>
        /// Counts Update ticks while the block cannot move down. Play locks the block once it
        /// reaches 300.
        /// </summary>
        int blockDownTime = 0;
        /// <summary>
        /// Counts Update ticks, not seconds. With the 1 ms step set in Initialize, 1000 ticks make
        /// one displayed second.
        /// </summary>
        double time = 0;
        /// <summary>
        /// keyTimer drives key repeat for all the arrow keys. Each first press sets it to -300, and
        /// the held key repeats once it passes 50.
        /// </summary>
        int comboTime = 0, comboLines = 0, keyTimer = 0;

        // Board
        int[,] board = new int[20, 10];
        /// <summary>
        /// Opponent board, written by the network thread in OpponentBoard and read by Draw.
        /// </summary>
        volatile int[,] vastaseBoard = new int[20, 10];
        /// <summary>
        /// 200 '0'/'1' characters in row-major order, rebuilt in each playing Update and set whole,
        /// so the network threads always read a complete board. This is the form sent to the
        /// opponent.
        /// </summary>
        string boardString = "";
        /// <summary>
        /// Vertical pixel offset added to settled cells, used to shake the board after a line
        /// clear.
        /// </summary>
        int grayY = 0;

        // Sounds
        SoundEffect line, blockFall;
        Song song;

        // Other
        int dropSpeed;
        KeyboardState oldState;

        // Player
        string name = "";
        /// <summary>
        /// Keys accepted for the high-score name. Key names for letters are the single capital
        /// letter, so only A to Z get through.
        /// </summary>
        string[] character = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        string ipPort = "";
        /// <summary>
        /// Characters accepted while typing the ip:port to join.
        /// </summary>
        string[] ipPortArray = { "0","1","2","3","4","5","6","7","8","9", ":", "." };

        // Console client
        IPEndPoint ip;
        Socket socket;
        string serverIp = "0";
        int serverPort = 0;
        /// <summary>
        /// Stays true in the code shown, so both sides' handshakes accept a "True" from the other
        /// side.
        /// </summary>
        bool ready = true;
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            
            // 470 x 509 fits one board and the side panel. ChangeGraphics widens the window to 810
            // so the opponent board fits.
            graphics.PreferredBackBufferHeight = 509;
            graphics.PreferredBackBufferWidth = 470;
            // Must run before Update so dropSpeed is non-zero when the first game starts.
            loadOptions();
            
            IsMouseVisible = true;
            MediaPlayer.IsRepeating = true;
            // The song plays at a tenth of full volume.
            MediaPlayer.Volume = 0.1f;
            IsFixedTimeStep = true;
            // With a fixed step of 1 ms, Update is asked for about 1000 times a second. All tick
            // counts in Update (dropSpeed, blockDownTime, keyTimer, the shake and fade steps) are
            // measured in these ticks.
            TargetElapsedTime = new TimeSpan(0,0,0,0,1);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            #region LoadTextures
            boardBackground = Content.Load<Texture2D>("bg");
            boardGrid = Content.Load<Texture2D>("grid");
            boardNext = Content.Load<Texture2D>("next");
            pauseBg = Content.Load<Texture2D>("paus");
            cheatLine = Content.Load<Texture2D>("cheatLine");
            statsBg = Content.Load<Texture2D>("statsBg");
            hiscoreBg = Content.Load<Texture2D>("hiscoreBg");
 
            // Loads blokk0 to blokk6 into the seven slots used by currentBlockColor and
            // nextBlockColor.
            for (int i = 0; i < blockColors.GetLength(0); i++)
            {
                blockColors[i] = Content.Load<Texture2D>("blokk" + i);

            }
            blockGray = Content.Load<Texture2D>("blokkHall");
            #endregion

            #region LoadFonts
            font = Content.Load<SpriteFont>("SpriteFont1");
            fontBig = Content.Load<SpriteFont>("SpriteFont2");
            fontSmall = Content.Load<SpriteFont>("SpriteFont3");
            #endregion

            // Applies the back-buffer size set in Initialize.
            graphics.ApplyChanges();
            gameState = State.MainMenu;
            song = Content.Load<Song>("song");
            line = Content.Load<SoundEffect>("line");
            blockFall = Content.Load<SoundEffect>("blockFall");
        }

        protected override void UnloadContent()
        {
    
        }

        protected override void Update(GameTime gameTime)
        {
            // Handles the return to the main menu requested by a network thread. The window size
            // and the state are changed here on the game thread, and the signal is then cleared
            // back to Multiplayer.
            if (newGameState == State.MainMenu)
            {
                ChangeGraphicsBack();
                gameState = State.MainMenu;
                Menu.newMenuState = State.MainMenu;
                newGameState = State.Multiplayer;
            }

            // Music only responds to Playing and Pause. Other states leave the player as it is.
            if (music == 1)
            {
                // Start the song playing
                if (gameState == State.Playing)
                {
                    if (musicState == 0)
                    {
                        MediaPlayer.Play(song);
                        musicState = 1;
                    }
                    else if (musicState == 2)
                    {
                        MediaPlayer.Resume();
                        musicState = 1;
                    }
                }
                else if (gameState == State.Pause)
                {
                    MediaPlayer.Pause();
                    musicState = 2;
                }
            }
           
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                Exit();
            }

            KeyboardState newState = Keyboard.GetState();
            // Shift state is published to Mootor every frame, as both pressed and released cases
            // are written.
            if (newState.IsKeyDown(Keys.LeftShift) || newState.IsKeyDown(Keys.RightShift))
            {
                Mootor.shift = true;
            }
            if (!newState.IsKeyDown(Keys.LeftShift) && !newState.IsKeyDown(Keys.RightShift))
            {
                Mootor.shift = false;
            }
            #region esc
            // Acts only on the first frame of a press, so holding Escape does not toggle Pause
            // back and forth.
            if (newState.IsKeyDown(Keys.Escape))
            {
                if (!oldState.IsKeyDown(Keys.Escape))
                {
                    if (gameState == State.MainMenu)
                    {
                        // Moves the highlight to Quit (index 4 of the main menu list), so a second
                        // Enter exits.
                        Menu.menuArraySelected = 4;
                    }
                    if (gameState == State.Pause || gameState == State.Playing)
                    {
                        if (gameState == State.Playing)
                        {
                            Menu.newMenuState = State.Pause;
                            gameState = State.Pause;
                        }
                        else
                        {
                            Menu.newMenuState = State.Playing;
                            Menu.menuRun = true;
                        }
                    }
                    if (gameState == State.MultiplayerWaitPlayer)
                    {
                        socket.Close();
                        ChangeGraphicsBack();
                        Menu.newMenuState = State.Multiplayer;
                        Menu.menuRun = true;
                    }
                    if (gameState == State.MultiplayerJoin)
                    {
                        Menu.menuArraySelected = 0;
                        Menu.newMenuState = State.Multiplayer;
                        Menu.menuRun = true;
                    }
                    if (gameState == State.Options || gameState == State.Multiplayer)
                    {
                        // With no option being edited, Escape leaves the menu. While an option is
                        // being edited (tempSelect 1 to 5), Escape reloads that option's stored
                        // value from the options file, which discards the unsaved change.
                        if (Menu.tempSelect == 0)
                        {
                            Menu.newMenuState = State.MainMenu;
                            Menu.menuRun = true;
                            Menu.menuArraySelected = 0;
                        }
                        else
                        {
                            switch (Menu.tempSelect)
                            {
                                case 1:
                                    level = Kasutajaliides.GetOption("startLvl");
                                    break;
                                case 2:
                                    scoreLimit = Kasutajaliides.GetOption("scoreLimit");
                                    break;
                                case 3:
                                    showCheatLine = Kasutajaliides.GetOption("cheatLine");
                                    break;
                                case 4:
                                    music = Kasutajaliides.GetOption("music"); 
                                    break;
                                case 5:
                                    sfx = Kasutajaliides.GetOption("sfx"); 
                                    break;
                            }
                            Menu.tempSelect = 0;
                        }
                    }
                }
            }
            #endregion esc

            #region Playing
            if (gameState == State.Playing || gameState == State.MultiplayerPlaying)
            {
                // Algoleku string
                string newBoardString = "";
                for (int i = 0; i < 20; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        if (board[i, j] == 1)
                            newBoardString += "1";
                        else newBoardString += "0";
                    }
                }
                boardString = newBoardString;

                time++;
                comboTime++;

                // Aeg
                if (time % dropSpeed == 0)
                {
                    score++;
                    if (Klotsid.CanMove("down", Klotsid.current_block, board))
                    {
                        // Klots liigub
                        for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                        {
                            Klotsid.current_block[i, 1]++;
                        }
                        didBlockMove = true;
                    }
                }
                // Lock delay: the block may still slide or turn for 300 ticks after landing.
                if (!Klotsid.CanMove("down", Klotsid.current_block, board))
                {
                    #region playingTimerForBlock
                    blockDownTime++;
                    if (!(blockDownTime < 300))
                    {
                        if (sfx == 1)
                        {
                            blockFall.Play();
                        }
                        // A block that lands without ever having moved down has no room below its
                        // spawn position, so that ends the game.
                        if (didBlockMove)
                        {
                            // Uus klots
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                // current_block rows are cells stored as [x, y], so y picks the
                                // board row and x the column.
                                board[Klotsid.current_block[i, 1], Klotsid.current_block[i, 0]] = 1;
                            }
                            // A new block is drawn only after the old one is written into the
                            // board.
                            Klotsid.generateFromBlocks();
                            blockDownTime = 0;
                            didBlockMove = false;
                        }
                        else
                        {
                            Menu.menuArraySelected = 0;
                            gameState = State.Gameover;
                            Menu.newMenuState = State.Gameover;
                        }
                    }
                    #endregion
                }

                // Kiirus level upiks (score/scoreLimit - level)
                scoreMid = scoreLimit != 0 ? (score / scoreLimit) - level : 0;
                if (scoreMid >= 1 && scoreLimit != 0 && level < 20)
                {
                    level++;
                    gameInfoText = "Level up";
                    gameInfoTextAlpha = 255;
                    gameInfoY = 228;
                    // Each level takes 50 ticks off the drop interval. Example: 1000 becomes 950.
                    dropSpeed -= 50;
                }

                // Floor of 25 ticks keeps dropSpeed positive for the modulo above.
                if (dropSpeed < 25)
                {
                    dropSpeed = 25;
                }

                if (level > 20)
                {
                    level = 20;
                }

                #region AjaMootor
                // time is in ticks of about 1 ms. Example: 125000 ticks gives 125 s, shown as
                // 02:05.
                double secondsFromTime = Math.Floor(time / 1000);
                int minutes = (int)Math.Floor(secondsFromTime / 60);
                secondsFromTime -= minutes * 60;
                int seconds = (int)secondsFromTime;
                text = Mootor.Zero(minutes) + ":" + Mootor.Zero(seconds);
                #endregion

                #region Info
                // gameInfo arvestamine
                if (time % 2 == 0)
                {
                    if (gameInfoTextAlpha > 1)
                    {
                        gameInfoTextAlpha--;
                    }
                }
                if (time % 5 == 0)
                {
                    if (gameInfoY > 120)
                    {
                        gameInfoY--;
                    }
                }
                #endregion

                #region board
                // Board arvestamine
                if (grayY != 0)
                {
                    GamePad.SetVibration(PlayerIndex.One, 1, 1);
                    if (time % 50 == 0)
                    {
                        switch (grayY)
                        {
                            case 3:
                                grayY = -3;
                                break;
                            case -3:
                                grayY = 2;
                                break;
                            case 2:
                                grayY = -2;
                                break;
                            case -2:
                                grayY = 1;
                                break;
                            case 1:
                                grayY = -1;
                                break;
                            case -1:
                                grayY = 0;
                                GamePad.SetVibration(PlayerIndex.One, 0, 0);
                                break;
                        }
                    }
                }
                #endregion

                #region UP
                // Klotsi pööramine
                if (newState.IsKeyDown(Keys.Up))
                {
                    if (!oldState.IsKeyDown(Keys.Up))
                    {
                        // Rotation turns the piece 90 degrees about its first cell, which stays in
                        // place.
                        int x_pos = Klotsid.current_block[0, 0];
                        int y_pos = Klotsid.current_block[0, 1];

                        int[,] copy = new int[Klotsid.current_block.GetLength(0), Klotsid.current_block.GetLength(1)];
                        for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                        {
                            copy[i, 0] = Klotsid.current_block[i, 0] - x_pos;
                            copy[i, 1] = Klotsid.current_block[i, 1] - y_pos;
                        }

                        int[,] rotated = new int[Klotsid.current_block.GetLength(0), Klotsid.current_block.GetLength(1)];
                        for (int i = 0; i < copy.GetLength(0); i++)
                        {
                            // Each offset (dx, dy) becomes (-dy, dx). Example: a cell one to the
                            // right of the pivot, (1, 0), moves to one below it, (0, 1).
                            rotated[i, 0] = x_pos - copy[i, 1];
                            rotated[i, 1] = y_pos + copy[i, 0];
                        }

                        bool allow = true;
                        for (int i = 0; i < copy.GetLength(0); i++)
                        {
                            // Bounds are checked before the board lookup. Once allow is false the
                            // lookup is skipped, so an out-of-range cell never indexes the board.
                            if (rotated[i, 0] < 0 || rotated[i, 1] < 0 || rotated[i, 0] > 9 || rotated[i, 1] > 19)
                            {
                                allow = false;
                            }
                            if (allow)
                            {
                                if (board[rotated[i, 1], rotated[i, 0]] == 1)
                                {
                                    allow = false;
                                }
                            }
                        }

                        // The rotation is applied whole or not at all. There is no wall kick, so a
                        // blocked turn is simply ignored.
                        if (allow)
                        {
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 0] = rotated[i, 0];
                                Klotsid.current_block[i, 1] = rotated[i, 1];
                            }
                        }
                    }
                }
                #endregion

                #region DOWN
                // Kukkumine alla
                if (newState.IsKeyDown(Keys.Down))
                {
                    // While Down is held the block drops one row every 33 ticks, unless the timed
                    // drop already moved it.
                    if (time % 33 == 0)
                    {
                        if (Klotsid.CanMove("down", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 1]++;
                            }
                            didBlockMove = true;
                        }
                    }
                }
                #endregion

                #region SPACE - klots kohe alla
                if (newState.IsKeyDown(Keys.Space))
                {
                    if (!oldState.IsKeyDown(Keys.Space))
                    {
                        while (Klotsid.CanMove("down", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 1]++;
                            }
                            didBlockMove = true;
                        }
                        // Any value of 300 or more makes the lock check above fire on the next
                        // frame. didBlockMove is true when the block fell at least one row, so a
                        // hard drop locks instead of ending the game.
                        blockDownTime = 1000;
                    }
                }
                #endregion

                #region Left
                if (newState.IsKeyDown(Keys.Left))
                {
                    if (!oldState.IsKeyDown(Keys.Left))
                    {
                        if (Klotsid.CanMove("left", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 0]--;
                            }
                        }
                        // First step happens at once. Repeat starts after 350 ticks (from -300 to
                        // past 50) and then comes every 51 ticks.
                        keyTimer = -300;
                    }
                    // Keys held since the previous frame are handled only by this repeat branch.
                    if (oldState.IsKeyDown(Keys.Left) && keyTimer > 50)
                    {
                        if (Klotsid.CanMove("left", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 0]--;
                            }
                        }
                        keyTimer = 0;
                    }
                    // Left and Right share keyTimer, so holding both interferes with the repeat
                    // timing.
                    keyTimer++;
                }
                #endregion

                #region Right
                if (newState.IsKeyDown(Keys.Right))
                {
                    if (!oldState.IsKeyDown(Keys.Right))
                    {
                        if (Klotsid.CanMove("right", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 0]++;
                            }
                        }
                        keyTimer = -300;
                    }
                    if (oldState.IsKeyDown(Keys.Right) && keyTimer > 50)
                    {
                        if (Klotsid.CanMove("right", Klotsid.current_block, board))
                        {
                            // Klots liigub
                            for (int i = 0; i < Klotsid.current_block.GetLength(0); i++)
                            {
                                Klotsid.current_block[i, 0]++;
                            }
                        }
                        keyTimer = 0;
                    }
                    keyTimer++;
                }
                #endregion
            } 
            #endregion
            else
            {
                // In menus Up and Down move the highlight, or change the value of the option being
                // edited when tempSelect is set. They use the same repeat timing as play.
                if (newState.IsKeyDown(Keys.Up))
                {
                    if (!oldState.IsKeyDown(Keys.Up))
                    {
                        if (Menu.tempSelect == 0)
                        {
                            Menu.menuMove("up");
                        }
                        else
                        {
                            Menu.changeOption("up");
                        }
                        keyTimer = -300;
                    }
                    if (oldState.IsKeyDown(Keys.Up) && keyTimer > 50)
                    {
                        if (Menu.tempSelect == 0)
                        {
                            Menu.menuMove("up");
                        }
                        else
                        {
                            Menu.changeOption("up");
                        }
                        keyTimer = 0;
                    }
                    keyTimer++;
                }
                if (newState.IsKeyDown(Keys.Down))
                {
                    if (!oldState.IsKeyDown(Keys.Down))
                    {
                        if (Menu.tempSelect == 0)
                        {
                            Menu.menuMove("down");
                        }
                        else
                        {
                            Menu.changeOption("down");
                        }
                        keyTimer = -300;
                    }
                    if (oldState.IsKeyDown(Keys.Down) && keyTimer > 50)
                    {
                        if (Menu.tempSelect == 0)
                        {
                            Menu.menuMove("down");
                        }
                        else
                        {
                            Menu.changeOption("down");
                        }
                        keyTimer = 0;
                    }
                    keyTimer++;
                }

                #region Enter
                if (newState.IsKeyDown(Keys.Enter))
                {
                    if (!oldState.IsKeyDown(Keys.Enter))
                    {
                        // The case numbers below are positions in the menuArray lists set in Draw,
                        // and blank entries are skipped over by Menu.menuMove.
                        switch (gameState)
                        {
                            #region MainMenu
                            case State.MainMenu:
                                switch (Menu.menuArraySelected)
                                {
                                    // Single player
                                    case 0:
                                        newGame();
                                        break;
                                    // Multiplayer
                                    case 1:
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.Multiplayer;
                                        Menu.menuRun = true;
                                        break;
                                    // Options
                                    case 2:
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.Options;
                                        Menu.menuRun = true;
                                        break;
                                    //Quit
                                    case 4:
                                        Exit();
                                        break;
                                }
                                break;
                                #endregion
                            #region Pause
                            case State.Pause:
                                switch (Menu.menuArraySelected)
                                {
                                    // Resume
                                    case 0:
                                        Menu.newMenuState = State.Playing;
                                        Menu.menuRun = true;
                                        break;
                                    // Restart
                                    case 1:
                                        newGame();
                                        break;
                                    // Main menu
                                    case 2:
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.MainMenu;
                                        Menu.menuRun = true;
                                        break;
                                    // Quit
                                    case 4:
                                        Exit();
                                        break;
                                }
                                break;
                                #endregion
                            #region Gameover
                            case State.Gameover:
                                switch (Menu.menuArraySelected)
                                {
                                    // Restart
                                    case 0:
                                        // Every way out of Game Over stores the score under the
                                        // name typed so far.
                                        Highscore.SaveHiScore(name, score);
                                        newGame();
                                        break;
                                    // Main menu
                                    case 1:
                                        Highscore.SaveHiScore(name, score);
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.MainMenu;
                                        Menu.menuRun = true;
                                        break;
                                    // Quit
                                    case 3:
                                        Highscore.SaveHiScore(name, score);
                                        Exit();
                                        break;
                                }
                                break;
                                #endregion
                            #region Options
                            case State.Options:
                                switch (Menu.menuArraySelected)
                                {
                                    // Level
                                    case 0:
                                        // Enter toggles editing. tempSelect is the item index plus
                                        // one, the value showMenu uses to keep only that item
                                        // bright. The second Enter writes the value to the options
                                        // file.
                                        if (Menu.tempSelect == 0)
                                        {
                                            Menu.tempSelect = 1;
                                        }
                                        else
                                        {
                                            Kasutajaliides.SetOption("startLvl", level);
                                            Menu.tempSelect = 0;
                                        }
                                        break;
                                    // Limit
                                    case 1:
                                        if (Menu.tempSelect == 0)
                                        {
                                            Menu.tempSelect = 2;
                                        }
                                        else
                                        {
                                            Kasutajaliides.SetOption("scoreLimit", scoreLimit);
                                            Menu.tempSelect = 0;
                                        }
                                        break;
                                    // Cheatline
                                    case 2:
                                        if (Menu.tempSelect == 0)
                                        {
                                            Menu.tempSelect = 3;
                                        }
                                        else
                                        {
                                            Kasutajaliides.SetOption("cheatLine", showCheatLine);
                                            Menu.tempSelect = 0;
                                        }
                                        break;
                                    // Music
                                    case 3:
                                        if (Menu.tempSelect == 0)
                                        {
                                            Menu.tempSelect = 4;
                                        }
                                        else
                                        {
                                            Kasutajaliides.SetOption("music", music);
                                            Menu.tempSelect = 0;
                                        }
                                        break;
                                    // SFX
                                    case 4:
                                        if (Menu.tempSelect == 0)
                                        {
                                            Menu.tempSelect = 5;
                                        }
                                        else
                                        {
                                            Kasutajaliides.SetOption("sfx", sfx);
                                            Menu.tempSelect = 0;
                                        }
                                        break;
                                    // Back
                                    case 6:
                                        Menu.tempSelect = 0;
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.MainMenu;
                                        Menu.menuRun = true;
                                        break;
                                }
                                break;
                                #endregion
                            #region multiplayer
                            case State.Multiplayer:
                                switch (Menu.menuArraySelected)
                                {
                                    // Create
                                    case 0:
                                        // The listener starts on its own thread. Accept blocks
                                        // there, so the menu keeps running while waiting.
                                        CreateServer();
                                        ChangeGraphics();
                                        // Highlights Back (index 3) in the waiting screen.
                                        Menu.menuArraySelected = 3;
                                        Menu.newMenuState = State.MultiplayerWaitPlayer;
                                        Menu.menuRun = true;
                                        break;
                                    // Join
                                    case 1:
                                        Menu.menuArraySelected = 2;
                                        Menu.newMenuState = State.MultiplayerJoin;
                                        Menu.menuRun = true;
                                        break;
                                    // Back
                                    case 3:
                                        ChangeGraphicsBack();
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.MainMenu;
                                        Menu.menuRun = true;
                                        break;
                                }
                                break;
                                #endregion
                            #region multiplayerWait
                            case State.MultiplayerWaitPlayer:
                                switch (Menu.menuArraySelected)
                                {
                                    case 3:
                                        socket.Close();
                                        ChangeGraphicsBack();
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.Multiplayer;
                                        Menu.menuRun = true;
                                        break;
                                }
                                break;
                                #endregion
                            #region multiplayerJoin
                            case State.MultiplayerJoin:
                                switch (Menu.menuArraySelected)
                                {
                                    case 2:
                                        // Expects "address:port". The address goes to
                                        // IPAddress.Parse on the join thread; without a whole
                                        // number after the colon, Join does nothing.
                                        string[] getServer = ipPort.Split(':');
                                        if (getServer.Length < 2 || !int.TryParse(getServer[1], out serverPort))
                                        {
                                            break;
                                        }
                                        serverIp = getServer[0];
                                        JoinToServer();
                                        ChangeGraphics();
                                        // The state does not change here. The join thread moves it
                                        // to MultiplayerReady once the connection is made.
                                        Menu.menuArraySelected = 0;
                                        break;
                                    case 3:
                                        Menu.menuArraySelected = 0;
                                        Menu.newMenuState = State.Multiplayer;
                                        Menu.menuRun = true;
                                        break;
                                }
                                break;
                                #endregion
                        }
                    }
                }
                #endregion

                #region Gameover
                if (gameState == State.Gameover)
                {
                    // Only newly pressed keys are taken, so a held key adds one character.
                    foreach (Keys keys in newState.GetPressedKeys())
                    {
                        if (newState.IsKeyDown(keys))
                        {
                            if (!oldState.IsKeyDown(keys))
                            {
                                if (keys == Keys.Back)
                                {
                                    if (name.Length > 0)
                                    {
                                        name = name.Remove((name.Length - 1), 1);
                                    }
                                }
                                else if (Mootor.In_array(keys.ToString(), character))
                                {
                                    name += keys.ToString();
                                }
                            }
                        }
                    }                    
                }
                if (gameState == State.MultiplayerJoin)
                {
                    foreach (Keys keys in newState.GetPressedKeys())
                    {
                        if (newState.IsKeyDown(keys))
                        {
                            if (!oldState.IsKeyDown(keys))
                            {
                                if (keys == Keys.Back)
                                {
                                    if (ipPort.Length > 0)
                                    {
                                        ipPort = ipPort.Remove((ipPort.Length - 1), 1);
                                    }
                                }
                                else if (Mootor.In_array(Mootor.FormatChar(keys.ToString()), ipPortArray))
                                {
                                    ipPort += Mootor.FormatChar(keys.ToString());
                                }
                            }
                        }
                    }    
                }
                #endregion

            }

            // A limit of 0 shows as "never" in the options menu.
            if (scoreLimit == 0)
            {
                scoreLimitString = "never";
            }
            else
            {
                scoreLimitString = "" + scoreLimit;
            }

            #region Menu effects
            // Runs in every state. Every 5 ticks the highlight brightness moves one step, rising
            // to 255 and falling to 117 and back.
            Menu.buttonTime++;
            if (Menu.buttonTime % 5 == 0)
            {
                /* Not in tempSelect */
                if (Menu.tempSelect == 0)
                {
                    if (Menu.rgb < 255 && Menu.fadingIn)
                    {
                        Menu.rgb += 1;
                    }
                    else
                    {
                        Menu.fadingIn = false;
                    }

                    if (Menu.rgb > 117 && !Menu.fadingIn)
                    {
                        Menu.rgb -= 1;
                    }
                    else
                    {
                        Menu.fadingIn = true;
                    }
                }
                /* Otherwise set to max */
                else
                {
                    // While an option is being edited, the highlight stays at full brightness.
                    Menu.rgb = 255;
                }
            }
            #endregion

            // Stored last, so every "!oldState.IsKeyDown" above sees the previous frame's keys.
            oldState = newState;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            spriteBatch.Begin();
            spriteBatch.Draw(boardBackground, new Vector2(0, 0), Color.White);
            
            if (gameState == State.Pause || gameState == State.Gameover || gameState == State.Playing || gameState == State.MultiplayerPlaying)
            {
                // Board cells are 24 px, with the grid origin at (21, 22). A cell's pixel position
                // is (column * 24 + 21, row * 24 + 22).
                spriteBatch.Draw(boardGrid, new Vector2(21, 22), Color.White);
                spriteBatch.Draw(boardNext, new Vector2(322, 22), Color.White);
                if (gameState == State.MultiplayerPlaying)
                {
                    // The second grid at x = 500 is only inside the 810-wide window that
                    // ChangeGraphics sets.
                    spriteBatch.Draw(boardGrid, new Vector2(500, 22), Color.White);
                }

                if (showCheatLine == 1)
                {
                    // Cheat joon
                    spriteBatch.Draw(cheatLine, new Vector2((Klotsid.current_block[0, 0] * 24) + 21, 22), Color.White);
                    spriteBatch.Draw(cheatLine, new Vector2((Klotsid.current_block[1, 0] * 24) + 21, 22), Color.White);
                    spriteBatch.Draw(cheatLine, new Vector2((Klotsid.current_block[2, 0] * 24) + 21, 22), Color.White);
                    spriteBatch.Draw(cheatLine, new Vector2((Klotsid.current_block[3, 0] * 24) + 21, 22), Color.White);
                }

                #region tetrisShape
                // Tetris shape
                spriteBatch.Draw(blockColors[currentBlockColor], new Vector2((Klotsid.current_block[0, 0] * 24) + 21, (Klotsid.current_block[0, 1] * 24) + 22), Color.White);
                spriteBatch.Draw(blockColors[currentBlockColor], new Vector2((Klotsid.current_block[1, 0] * 24) + 21, (Klotsid.current_block[1, 1] * 24) + 22), Color.White);
                spriteBatch.Draw(blockColors[currentBlockColor], new Vector2((Klotsid.current_block[2, 0] * 24) + 21, (Klotsid.current_block[2, 1] * 24) + 22), Color.White);
                spriteBatch.Draw(blockColors[currentBlockColor], new Vector2((Klotsid.current_block[3, 0] * 24) + 21, (Klotsid.current_block[3, 1] * 24) + 22), Color.White);
                #endregion

                #region Board
                int gray;
                for (int i = 0; i < board.GetLength(0); i++)
                {
                    gray = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        if (board[i, j] == 1)
                        {
                            gray++;
                            // grayY shakes only the settled cells, not the falling block.
                            spriteBatch.Draw(blockGray, new Vector2((j * 24) + 21, (i * 24) + 22 + grayY), Color.White);
                        }
                    }
                    // Rida red - jätab sisse
                    if (gray == board.GetLength(1))
                    {
                        for (int j = 0; j < board.GetLength(1); j++)
                        {
                            board[i, j] = 0;
                        }
                        grayY = 3;
                        if (sfx == 1)
                        {
                            line.Play(0.03f, 0, 0);
                        }
                        // Liigutab ülemised ühe võrra alla
                        for (int row = i - 1; row >= 0; row--)
                        {
                            for (int column = 0; column < board.GetLength(1); column++)
                            {
                                while (Klotsid.CanGrayMove(row, column, board))
                                {
                                    board[row, column] = 0;
                                    board[row + 1, column] = 1;
                                }
                            }
                        }
                        lines++;
                        // Combo
                        if (comboTime < 3)
                        {
                            switch (comboLines)
                            {
                                case 1:
                                    score += 125;
                                    comboLines++;
                                    gameInfoText = "+225";
                                    gameInfoY = 228;
                                    gameInfoTextAlpha = 255;
                                    break;
                                case 2:
                                    score += 150;
                                    comboLines++;
                                    gameInfoText = "+375"; gameInfoY = 228;
                                    gameInfoTextAlpha = 255;
                                    break;
                                case 3:
                                    score += 175;
                                    // Setting comboTime to 3 closes the combo, so a following
                                    // clear starts a new one.
                                    comboTime = 3;
                                    gameInfoText = "+550"; gameInfoY = 228;
                                    gameInfoTextAlpha = 255;
                                    break;
                            }
                        }
                        else
                        {
                            score += 100;
                            comboTime = 0;
                            comboLines = 1;
                            gameInfoText = "+100";
                            gameInfoY = 228;
                            gameInfoTextAlpha = 255;
                        }
                    }
                }
                #endregion

                #region Info
                // Info tabel
                spriteBatch.DrawString(font, "Time", new Vector2(280, 141), Color.Black);
                // In the 810-wide window, values line up at 810 / 2 + 30 = 435 so they stay beside
                // the left board.
                if(!(gameState == State.MultiplayerPlaying)) alignRight(GraphicsDevice.Viewport.Width - 30, 141, text, font, Color.Black);
                else alignRight(GraphicsDevice.Viewport.Width / 2 + 30, 141, text, font, Color.Black);
                spriteBatch.DrawString(font, "Level", new Vector2(280, 171), Color.Black);
                if (!(gameState == State.MultiplayerPlaying)) alignRight(GraphicsDevice.Viewport.Width - 30, 171, level.ToString(), font, Color.Black);
                else alignRight(GraphicsDevice.Viewport.Width / 2 + 30, 171, level.ToString(), font, Color.Black);
                spriteBatch.DrawString(font, "Lines", new Vector2(280, 201), Color.Black);
                if (!(gameState == State.MultiplayerPlaying)) alignRight(GraphicsDevice.Viewport.Width - 30, 201, lines.ToString(), font, Color.Black);
                else alignRight(GraphicsDevice.Viewport.Width / 2 + 30, 201, lines.ToString(), font, Color.Black);
                spriteBatch.DrawString(font, "Score", new Vector2(280, 231), Color.Black);
                if (!(gameState == State.MultiplayerPlaying)) alignRight(GraphicsDevice.Viewport.Width - 30, 231, score.ToString(), font, Color.Black);
                else alignRight(GraphicsDevice.Viewport.Width / 2 + 30, 231, score.ToString(), font, Color.Black);

                #region hiscore
                // The high-score table only appears in single-player play. newGame must have
                // filled the arrays before this point.
                if (gameState == State.Playing)
                {
                    spriteBatch.Draw(hiscoreBg, new Vector2(GraphicsDevice.Viewport.Width - 192, 307), Color.White);
                    for (int i = 0; i < hiscore_scores.Length; i++)
                    {
                        spriteBatch.DrawString(fontSmall, hiscore_names[i], new Vector2(281, 307 + (i * 20)), Color.Black);
                        alignRight(GraphicsDevice.Viewport.Width - 30, 307 + (i * 20), hiscore_scores[i].ToString(), fontSmall, Color.Black);
                        // At most ten rows are drawn.
                        if (i == 9)
                        {
                            break;
                        }
                    }
                }
                #endregion

                // Info tabeli info
                #region Info Text
                centerText(240, 21, gameInfoY, gameInfoText, font, new Color(0, 0, 0, gameInfoTextAlpha));
                #endregion

                #region Next block
                for (int i = 0; i < Klotsid.next_block.GetLength(0); i++)
                    {
                    // -4 ja +324 ja +120 selleks joondada plokk keskele tabelis
                        spriteBatch.Draw(blockColors[nextBlockColor], new Vector2((Klotsid.next_block[i, 0] - 4) * 24 + 324, (Klotsid.next_block[i, 1] - 4) * 24 + 120), Color.White);
                    }
                #endregion

            }
            #endregion

            #region Pause icon
            // Every state other than the two playing states draws the overlay and a menu over the
            // board area.
            if (gameState != State.Playing && gameState != State.MultiplayerPlaying)
            {
                spriteBatch.Draw(pauseBg, new Vector2(0, 0), Color.White);

                switch (gameState)
                {
                    #region MainMenu
                    case State.MainMenu:
                        // Drawn twice, the first in black 3 px lower and to the right, for a drop
                        // shadow. The title slides with the menu at a fifth of its speed.
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "T nagu Tetris", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "T nagu Tetris", fontBig, new Color(255, 255, 255));
                        // Blank entries keep index positions, so Quit stays at 4 as the Enter and
                        // Escape handlers expect.
                        Menu.menuArray = new string[5] { "Single player", "Multiplayer", "Options", "", "Quit" };
                        showMenu();
                        break;
                    #endregion
                    #region Pause
                    case State.Pause:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "Paused", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "Paused", fontBig, new Color(255, 255, 255));
                        Menu.menuArray = new string[5] { "Resume", "Restart", "Main menu", "", "Quit" };
                        showMenu();
                        break;
                        #endregion
                    #region Gameover
                    case State.Gameover:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "GAME OVER", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "GAME OVER", fontBig, new Color(255, 255, 255));
                        Menu.menuArray = new string[4] { "Restart", "Main menu", "", "Quit" };
                        showMenu();
                        // Name
                        centerText(graphics.PreferredBackBufferWidth, (int)((Menu.menuArray.GetLength(0) + 3) * Menu.menuOffset * 0.2) + 2, 302, "Please enter your name:\n" + name, font, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)((Menu.menuArray.GetLength(0) + 3) * Menu.menuOffset * 0.2), 300, "Please enter your name:\n" + name, font, new Color(255, 255, 255));
                        break;
                    #endregion
                    #region Setup
                    case State.Options:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "Options", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "Options", fontBig, new Color(255, 255, 255));
                        Menu.menuArray = new string[7] {
                            "Starting level <" + level + ">", 
                            "Next level limit <" + scoreLimitString + ">", 
                            "Show where block falls <" + Kasutajaliides.OnOff(showCheatLine) + ">",
                            "Music <" + Kasutajaliides.OnOff(music) + ">", 
                            "Sound effects <" + Kasutajaliides.OnOff(sfx) + ">", 
                            "",
                            "Back"};
                        showMenu();
                        break;
                    #endregion
                    #region Multiplayer
                    case State.Multiplayer:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "Multiplayer", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "Multiplayer", fontBig, new Color(255, 255, 255));
                        Menu.menuArray = new string[4] { "Create",  "Join", "", "Back"};
                        showMenu();
                        break;
                    #endregion
                    #region Waiting for player
                    case State.MultiplayerWaitPlayer:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "Multiplayer", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "Multiplayer", fontBig, new Color(255, 255, 255));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 2, 202, "Waiting for opponent...", font, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 200, "Waiting for opponent...", font, new Color(255, 255, 255));
                        Menu.menuArray = new string[4] { "", "", "", "Back" };
                        showMenu();
                        break;
                    #endregion
                    #region Join
                     case State.MultiplayerJoin:
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 3, 83, "Multiplayer", fontBig, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 80, "Multiplayer", fontBig, new Color(255, 255, 255));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2) + 2, 152, "Enter IP and Port (ip:port):\n<" + ipPort + ">", font, new Color(0, 0, 0));
                        centerText(graphics.PreferredBackBufferWidth, (int)(Menu.menuOffset * 0.2), 150, "Enter IP and Port (ip:port):\n<" + ipPort + ">", font, new Color(255, 255, 255));
                        Menu.menuArray = new string[4] { "", "", "Join", "Back" };
                        showMenu();
                        break;
                        #endregion
                }
            }
            #endregion

            #region Display opponent
            if (gameState == State.MultiplayerPlaying)
            {
                for (int i = 0; i < vastaseBoard.GetLength(0); i++)
                {
                    for (int j = 0; j < vastaseBoard.GetLength(1); j++)
                    {
                        // Drawn in red on the second grid. grayY also shakes this board when the
                        // local board shakes.
                        if (vastaseBoard[i, j] == 1)
                        {
                            spriteBatch.Draw(blockGray, new Vector2((j * 24) + 500, (i * 24) + 22 + grayY), Color.Red);
                        }
                    }
                }
            }
            #endregion

            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws text centred on offX + width / 2 horizontally and on offY vertically.
        /// </summary>
        void centerText(int width, int offX, int offY, string text, SpriteFont font, Color color)
        {
            Vector2 textOffset = font.MeasureString(text);
            Vector2 center = new Vector2(offX + (width / 2), offY);
            spriteBatch.DrawString(font, text, center - textOffset / 2, color);
        }
        /// <summary>
        /// Draws text so that it ends at x = right.
        /// </summary>
        void alignRight(float right, float top, string text, SpriteFont font, Color color)
        {
            Vector2 textOffset = font.MeasureString(text);
            Vector2 position = new Vector2(right - textOffset.X, top);
            spriteBatch.DrawString(font, text, position, color);
        }
        /// <summary>
        /// Starts a round: reloads the high scores and options, then clears the board and counters.
        /// It is also called from the network threads when a match starts.
        /// </summary>
        void newGame(){
            hiscore_names = Highscore.ReadHiScoreNames();
            hiscore_scores = Highscore.ReadHiScoreScores();
            // Sorting the scores with the names as items keeps pairs together. Reversing both
            // gives highest first.
            Array.Sort(hiscore_scores, hiscore_names);
            Array.Reverse(hiscore_scores);
            Array.Reverse(hiscore_names);

            // Reloading options also sets dropSpeed from the stored starting level, which undoes
            // earlier level-ups.
            loadOptions();
            time = 0;
            score = 0;
            lines = 0;
            gameInfoY = 228;
            blockDownTime = 0;
            didBlockMove = false;
            board = new int[20, 10];
            boardString = new string('0', 200);
            Klotsid.next_block = new int[4, 2];
            Klotsid.current_block = new int[4, 2];
            Klotsid.generateFromBlocks();
            gameState = State.Playing;
            musicState = 0;
        }

        void loadOptions()
        {
            // Relative path, so the file is looked up in the process's current directory.
            string FailiNimi = "options.xml";
            if (File.Exists(FailiNimi))
            {
                level = Kasutajaliides.GetOption("startLvl");
                dropSpeed = 1000 - (level * 50);
                showCheatLine = Kasutajaliides.GetOption("cheatLine");
                scoreLimit = Kasutajaliides.GetOption("scoreLimit");
                music = Kasutajaliides.GetOption("music");
                sfx = Kasutajaliides.GetOption("sfx");
            }
            else
            {
                // Creates the default file and reads it again. If the file still does not exist,
                // this recursion does not end.
                Kasutajaliides.MakeXMLOptions();
                loadOptions();
            }
        }

        /// <summary>
        /// Draws Menu.menuArray and runs the slide-out. Once menuRun is set, menuOffset grows by
        /// 18% each frame (1, 1.18, 1.39 and so on). When it passes window width + 10000, the state
        /// switches to Menu.newMenuState.
        /// </summary>
        void showMenu()
        {
            if (Menu.menuRun)
            {
                if (Menu.menuOffset == 0)
                {
                    Menu.menuOffset = 1;
                }
                Menu.menuOffset += Menu.menuOffset * 0.18f;
                if (Menu.menuOffset > graphics.PreferredBackBufferWidth + 10000)
                {
                    Menu.menuRun = false;
                    gameState = Menu.newMenuState;
                }
            }
            else
            {
                Menu.menuOffset = 0f;
            }

            #region menuArray
            for (int i = 0; i < Menu.menuArray.GetLength(0); i++)
            {
                if (Menu.menuArray[i] != "")
                {
                    Menu.color = Color.White;
                    if (Menu.menuArraySelected == i)
                    {
                        Menu.color = Color.Yellow;
                        Menu.color.R = (byte)Menu.rgb;
                        Menu.color.G = (byte)Menu.rgb;
                    }
                    // Item i moves right at (i + 2) times menuOffset, so lower items leave faster.
                    // The black copy 2 px down and to the right is the shadow.
                    spriteBatch.DrawString(font, Menu.menuArray[i], new Vector2(((i + 2) * Menu.menuOffset) + 22, 182 + (i * 25)), Color.Black);
                    /* if Not in tempSelect */
                    if (Menu.tempSelect == 0)
                    {
                        spriteBatch.DrawString(font, Menu.menuArray[i], new Vector2(((i + 2) * Menu.menuOffset) + 20, 180 + (i * 25)), Menu.color);
                    }
                    /* Otherwise dim rest */
                    else
                    {
                        // While editing, only the item whose index plus one equals tempSelect
                        // stays in colour. The others are drawn in khaki.
                        if (Menu.tempSelect == (i + 1))
                        {
                            spriteBatch.DrawString(font, Menu.menuArray[i], new Vector2(((i + 2) * Menu.menuOffset) + 20, 180 + (i * 25)), Menu.color);
                        }
                        else
                        {
                            spriteBatch.DrawString(font, Menu.menuArray[i], new Vector2(((i + 2) * Menu.menuOffset) + 20, 180 + (i * 25)), Color.DarkKhaki);
                        }
                    }

                }
            }
            #endregion
        }

        /// <summary>
        /// Widens the window to 810 to fit both boards. ApplyChanges resizes the back buffer at
        /// once.
        /// </summary>
        void ChangeGraphics()
        {
            graphics.PreferredBackBufferHeight = 509;
            graphics.PreferredBackBufferWidth = 810;
            graphics.ApplyChanges();
        }

        void ChangeGraphicsBack()
        {
            graphics.PreferredBackBufferHeight = 509;
            graphics.PreferredBackBufferWidth = 470;
            graphics.ApplyChanges();
        }

        void JoinToServer()
        {
            Thread JoinToThread = new Thread(new ThreadStart(JoinTo));
            JoinToThread.Start();
        }

        /// <summary>
        /// Runs on its own thread. It connects, then sends and receives boards in step with the
        /// server until the state leaves MultiplayerPlaying.
        /// </summary>
        void JoinTo()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // IPv4 TCP only. A bad address or port throws here and ends the join as a socket
                // error does.
                ip = new IPEndPoint(IPAddress.Parse(serverIp), serverPort);
                socket.Connect(ip);
                // The state set here lets the loop below begin the handshake.
                gameState = Game1.State.MultiplayerReady;    

                while (true)
                {
                    if (gameState == Game1.State.MultiplayerReady) // Ready start loop
                    {
                        byte[] data = new byte[1024];
                        // The server sends "True" first. The client starts its game on that and
                        // then answers with its own ready flag.
                        int getReady = socket.Receive(data);
                        string getReadyString = Encoding.ASCII.GetString(data, 0, getReady);
                        if (getReadyString.Equals("True") && ready)
                        {
                            newGame();
                            gameState = State.MultiplayerPlaying;
                        }
                        string sendReady = ready.ToString();
                        byte[] sendReadyData = Encoding.ASCII.GetBytes(sendReady);
                        socket.Send(sendReadyData, sendReadyData.Length, SocketFlags.None);
                    
                    
                        // The client receives the server's board before sending its own, which is
                        // the reverse of the server's order. Each side therefore waits on the
                        // other and they stay in lockstep.
                        while(gameState == State.MultiplayerPlaying)
                        {
                            while (gameState == State.MultiplayerPlaying)
                            {
                                sendReadyData = new byte[1024];
                                getReady = socket.Receive(sendReadyData);
                                getReadyString = Encoding.ASCII.GetString(sendReadyData, 0, getReady);
                                OpponentBoard(getReadyString);
                                data = Encoding.ASCII.GetBytes(boardString);
                                socket.Send(data, data.Length, SocketFlags.None); 
                            }
                        }
                    }
                    if (gameState == Game1.State.MainMenu) {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Closes the socket and asks Update on the game thread to restore the window and
                // show the main menu.
                newGameState = Game1.State.MainMenu;
                socket.Close();
                return;
            }
            // Asks Update on the game thread to restore the window and show the main menu.
            newGameState = Game1.State.MainMenu;
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }

        void CreateServer()
        {
            Thread HandleThread = new Thread(new ThreadStart(HandleServer));
            HandleThread.Start();
        }

        /// <summary>
        /// Listens on every interface at the port stored under "port" in the options file. Accept
        /// blocks until one opponent connects.
        /// </summary>
        void HandleServer()
        {
            ip = new IPEndPoint(IPAddress.Any, Kasutajaliides.GetOption("port"));
            socket = new Socket(AddressFamily.InterNetwork,
                       SocketType.Stream, ProtocolType.Tcp);

            Socket client;
            try
            {
                socket.Bind(ip);
                socket.Listen(10);
                client = socket.Accept();
            }
            catch (Exception)
            {
                // Leaving the waiting screen closes the socket, which ends Bind or Accept here.
                return;
            }
            gameState = Game1.State.MultiplayerReady;        
            while (true)
            {
                if (gameState == Game1.State.MultiplayerReady) // Ready start loop
                {
                    // The server always sends "True", then waits for the client's ready string
                    // before starting.
                    byte[] sendReady = Encoding.ASCII.GetBytes("True");
                    client.Send(sendReady, sendReady.Length, SocketFlags.None);

                    byte[] getReadyData = new byte[1024];
                    int data = client.Receive(getReadyData);
                    string getReadyString = Encoding.ASCII.GetString(getReadyData, 0, data);
                    if (getReadyString.Equals("True") && ready)
                    {
                        newGame();
                        gameState = State.MultiplayerPlaying;
                        while(gameState == State.MultiplayerPlaying)
                        {
                            try
                            {
                                // The server sends its board first and then reads the client's. A
                                // missing opponent therefore blocks here until the socket fails.
                                sendReady = Encoding.ASCII.GetBytes(boardString);
                                client.Send(sendReady, sendReady.Length, SocketFlags.None);
                                getReadyData = new byte[1024];
                                data = client.Receive(getReadyData);
                                getReadyString = Encoding.ASCII.GetString(getReadyData, 0, data);
                                OpponentBoard(getReadyString);
                            }
                            catch(Exception)
                            {
                                // Any send or receive failure ends the match and returns to the
                                // menu by way of newGameState below.
                                gameState = State.MainMenu;
                            }
                        }
                    }
                }
                if (gameState == Game1.State.MainMenu) {
                    break;
                }
            }
            newGameState = Game1.State.MainMenu;
            client.Close();
            socket.Close();
        }

        /// <summary>
        /// Reads the first 200 characters of a received board string, row-major, into vastaseBoard.
        /// Shorter strings are ignored and the last board stays shown. Any character other than a
        /// digit counts as an empty cell.
        /// </summary>
        void OpponentBoard(string stringData)
        {
            if (stringData == null || stringData.Length < 200)
            {
                return;
            }
            char[] charData = stringData.ToCharArray();
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    char c = charData[(i * 10) + j];
                    vastaseBoard[i, j] = (c >= '0' && c <= '9') ? c - '0' : 0;
                }
            }
        }

    }
}
