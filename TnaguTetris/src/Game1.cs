using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using WindowsGame1;

namespace TnaguTetris
{
    /// <summary>
    /// Runs menus, single-player play and the two-player network mode from one Update/Draw loop,
    /// through this part's own Mootor, Menu, Klotsid and Highscore.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Mootor mootor;
        Menu menu;
        Klotsid klotsid = new Klotsid();
        Highscore highscore = new Highscore();

        int lines = 0, score = 0;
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

        /// <summary>
        /// 0 = song not started, 1 = playing, 2 = paused by the Pause state.
        /// </summary>
        int musicState = 0;
        string scoreLimitString;
        string gameInfoText = "";
        int gameInfoTextAlpha = 0,
            gameInfoY = 228;

        /// <summary>
        /// Update ticks of about 1 ms each; 1000 make one displayed second.
        /// </summary>
        double time = 0;
        int comboTime = 0, comboLines = 0, keyTimer = 0;

        // Board
        int[,] board = new int[20, 10];
        volatile int[,] vastaseBoard = new int[20, 10];
        /// <summary>
        /// 200 '0'/'1' characters in row-major order, rebuilt in each playing Update and set whole,
        /// so the network threads always send a complete board.
        /// </summary>
        volatile string boardString = new string('0', 200);
        int grayY = 0;

        // Sounds
        SoundEffect line, blockFall;
        Song song;

        // Other
        int dropSpeed;
        KeyboardState oldState;

        // Player
        string name = "";
        string[] character = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        string ipPort = "";
        string[] ipPortArray = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", ":", "." };

        // Network
        IPEndPoint ip;
        Socket socket;
        string serverIp = "0";
        int serverPort = 0;
        bool ready = true;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // 470 x 509 fits one board and the side panel; ChangeGraphics widens it to 810.
            graphics.PreferredBackBufferHeight = 509;
            graphics.PreferredBackBufferWidth = 470;
            mootor = new Mootor();
            menu = new Menu(mootor);
            dropSpeed = 1000 - (mootor.GetLevel() * 50);

            IsMouseVisible = true;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 0.1f;
            // Update runs about 1000 times a second; all tick counts are in these ticks.
            IsFixedTimeStep = true;
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 1);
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

            graphics.ApplyChanges();
            menu.SetState(Menu.MainmenuIntValue, 0);
            song = Content.Load<Song>("song");
            line = Content.Load<SoundEffect>("line");
            blockFall = Content.Load<SoundEffect>("blockFall");
        }

        protected override void Update(GameTime gameTime)
        {
            int state = menu.GetState();

            // Music only responds to Playing and Pause.
            if (mootor.GetMusic() == 1)
            {
                if (state == Menu.PlayingIntValue)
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
                else if (state == Menu.PauseIntValue)
                {
                    MediaPlayer.Pause();
                    musicState = 2;
                }
            }

            KeyboardState newState = Keyboard.GetState();
            mootor.shift = newState.IsKeyDown(Keys.LeftShift) || newState.IsKeyDown(Keys.RightShift);

            #region esc
            if (newState.IsKeyDown(Keys.Escape) && !oldState.IsKeyDown(Keys.Escape))
            {
                switch (state)
                {
                    case Menu.MainmenuIntValue:
                        // Highlights Quit, so a second Enter exits.
                        menu.menuArraySelected = 6;
                        break;
                    case Menu.PlayingIntValue:
                        menu.SetState(Menu.PauseIntValue, 0);
                        break;
                    case Menu.PauseIntValue:
                        menu.SetNewState(Menu.PlayingIntValue, 0);
                        break;
                    case Menu.MultiplayerWaitPlayerIntValue:
                        StopServer();
                        ChangeGraphicsBack();
                        menu.SetNewState(Menu.MultiplayerIntValue, 0);
                        break;
                    case Menu.MultiplayerJoinIntValue:
                        ChangeGraphicsBack();
                        menu.SetNewState(Menu.MultiplayerIntValue, 0);
                        break;
                    case Menu.OptionsIntValue:
                    case Menu.MultiplayerIntValue:
                    case Menu.HelpIntValue:
                    case Menu.CreditsIntValue:
                        // While an option is edited, Escape reloads its stored value instead.
                        switch (menu.tempSelect)
                        {
                            case 0:
                                menu.SetNewState(Menu.MainmenuIntValue, 0);
                                break;
                            case 1:
                                mootor.SetLevel(Kasutajaliides.GetOption("startLvl"));
                                break;
                            case 2:
                                mootor.SetScoreLimit(Kasutajaliides.GetOption("scoreLimit"));
                                break;
                            case 3:
                                mootor.SetCheatLine(Kasutajaliides.GetOption("cheatLine"));
                                break;
                            case 4:
                                mootor.SetMusic(Kasutajaliides.GetOption("music"));
                                break;
                            case 5:
                                mootor.SetSfx(Kasutajaliides.GetOption("sfx"));
                                break;
                        }
                        menu.tempSelect = 0;
                        break;
                }
            }
            #endregion esc

            #region Playing
            if (state == Menu.PlayingIntValue || state == Menu.MultiplayerPlayingIntValue)
            {
                // Algoleku string
                string newBoardString = "";
                for (int i = 0; i < 20; i++)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        newBoardString += board[i, j] == 1 ? "1" : "0";
                    }
                }
                boardString = newBoardString;

                time++;
                comboTime++;

                // Aeg
                if (time % dropSpeed == 0)
                {
                    score++;
                    MoveBlock(0, 1);
                }
                // Lock delay: the block may still slide or turn for 300 ticks after landing.
                if (!klotsid.CanMove("down", klotsid.current_block, board))
                {
                    klotsid.blockDownTime++;
                    if (!(klotsid.blockDownTime < 300))
                    {
                        if (mootor.GetSfx() == 1)
                        {
                            blockFall.Play();
                        }
                        // A block that never moved down has no room below its spawn: game over.
                        if (klotsid.didBlockMove)
                        {
                            // Uus klots
                            for (int i = 0; i < klotsid.current_block.GetLength(0); i++)
                            {
                                board[klotsid.current_block[i, 1], klotsid.current_block[i, 0]] = 1;
                            }
                            klotsid.generateFromBlocks();
                            klotsid.blockDownTime = 0;
                            klotsid.didBlockMove = false;
                        }
                        else if (state == Menu.MultiplayerPlayingIntValue)
                        {
                            // The exchange thread then closes the connection, which ends the
                            // other side's round too.
                            menu.SetState(Menu.MultiplayerGameOverIntValue, 0);
                        }
                        else
                        {
                            menu.SetState(Menu.GameoverIntValue, 0);
                        }
                    }
                }

                // Kiirus level upiks (score/scoreLimit - level)
                int scoreLimit = mootor.GetScoreLimit();
                scoreMid = scoreLimit != 0 ? (score / scoreLimit) - mootor.GetLevel() : 0;
                if (scoreMid >= 1 && scoreLimit != 0 && mootor.GetLevel() < 20)
                {
                    mootor.SetLevel(mootor.GetLevel() + 1);
                    gameInfoText = "Level up";
                    gameInfoTextAlpha = 255;
                    gameInfoY = 228;
                    dropSpeed -= 50;
                }
                if (dropSpeed < 25)
                {
                    dropSpeed = 25;
                }
                if (mootor.GetLevel() > 20)
                {
                    mootor.SetLevel(20);
                }

                #region AjaMootor
                int seconds = (int)Math.Floor(time / 1000);
                text = (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
                #endregion

                #region Info
                if (time % 2 == 0 && gameInfoTextAlpha > 1)
                {
                    gameInfoTextAlpha--;
                }
                if (time % 5 == 0 && gameInfoY > 120)
                {
                    gameInfoY--;
                }
                #endregion

                #region board
                // The shake after a line clear steps 3, -3, 2, -2, 1, -1, 0 every 50 ticks.
                if (grayY != 0 && time % 50 == 0)
                {
                    grayY = grayY > 0 ? -grayY : -grayY - 1;
                }
                #endregion

                #region UP
                // Klotsi pööramine
                if (newState.IsKeyDown(Keys.Up) && !oldState.IsKeyDown(Keys.Up))
                {
                    Rotate();
                }
                #endregion

                #region DOWN
                if (newState.IsKeyDown(Keys.Down) && time % 33 == 0)
                {
                    MoveBlock(0, 1);
                }
                #endregion

                #region SPACE - klots kohe alla
                if (newState.IsKeyDown(Keys.Space) && !oldState.IsKeyDown(Keys.Space))
                {
                    while (MoveBlock(0, 1))
                    {
                    }
                    // Locks on the next frame; a block that fell at least one row does not end the
                    // game.
                    klotsid.blockDownTime = 1000;
                }
                #endregion

                #region Left and Right
                // First step at once, repeat after 350 ticks and then every 51 ticks.
                if (newState.IsKeyDown(Keys.Left))
                {
                    RepeatKey(Keys.Left, newState, () => MoveBlock(-1, 0));
                }
                if (newState.IsKeyDown(Keys.Right))
                {
                    RepeatKey(Keys.Right, newState, () => MoveBlock(1, 0));
                }
                #endregion
            }
            #endregion
            else
            {
                // In menus Up and Down move the highlight, or change the option being edited.
                if (newState.IsKeyDown(Keys.Up))
                {
                    RepeatKey(Keys.Up, newState, () => MenuKey("up"));
                }
                if (newState.IsKeyDown(Keys.Down))
                {
                    RepeatKey(Keys.Down, newState, () => MenuKey("down"));
                }

                #region Enter
                if (newState.IsKeyDown(Keys.Enter) && !oldState.IsKeyDown(Keys.Enter))
                {
                    // The case numbers are positions in the menuArray lists set in Draw.
                    switch (state)
                    {
                        #region Mainmenu
                        case Menu.MainmenuIntValue:
                            switch (menu.menuArraySelected)
                            {
                                case 0:
                                    newGame();
                                    break;
                                case 1:
                                    menu.SetNewState(Menu.MultiplayerIntValue, 0);
                                    break;
                                case 2:
                                    menu.SetNewState(Menu.OptionsIntValue, 0);
                                    break;
                                case 3:
                                    menu.SetNewState(Menu.HelpIntValue, 7);
                                    break;
                                case 4:
                                    menu.SetNewState(Menu.CreditsIntValue, 7);
                                    break;
                                case 6:
                                    Exit();
                                    break;
                            }
                            break;
                        #endregion
                        #region Pause
                        case Menu.PauseIntValue:
                            switch (menu.menuArraySelected)
                            {
                                case 0:
                                    menu.SetNewState(Menu.PlayingIntValue, 0);
                                    break;
                                case 1:
                                    newGame();
                                    break;
                                case 2:
                                    menu.SetNewState(Menu.MainmenuIntValue, 0);
                                    break;
                                case 4:
                                    Exit();
                                    break;
                            }
                            break;
                        #endregion
                        #region Gameover
                        case Menu.GameoverIntValue:
                            // Every way out of Game Over stores the score under the typed name.
                            switch (menu.menuArraySelected)
                            {
                                case 0:
                                    highscore.SaveHiScore(name, score);
                                    newGame();
                                    break;
                                case 1:
                                    highscore.SaveHiScore(name, score);
                                    menu.SetNewState(Menu.MainmenuIntValue, 0);
                                    break;
                                case 3:
                                    highscore.SaveHiScore(name, score);
                                    Exit();
                                    break;
                            }
                            break;
                        #endregion
                        #region Options
                        case Menu.OptionsIntValue:
                            if (menu.menuArraySelected == 6)
                            {
                                menu.tempSelect = 0;
                                menu.SetNewState(Menu.MainmenuIntValue, 0);
                            }
                            else if (menu.tempSelect == 0)
                            {
                                // tempSelect is the item index plus one while it is edited.
                                menu.tempSelect = menu.menuArraySelected + 1;
                            }
                            else
                            {
                                // The second Enter stores the value in the options file.
                                switch (menu.tempSelect)
                                {
                                    case 1:
                                        Kasutajaliides.SetOption("startLvl", mootor.GetLevel());
                                        break;
                                    case 2:
                                        Kasutajaliides.SetOption("scoreLimit", mootor.GetScoreLimit());
                                        break;
                                    case 3:
                                        Kasutajaliides.SetOption("cheatLine", mootor.GetCheatLine());
                                        break;
                                    case 4:
                                        Kasutajaliides.SetOption("music", mootor.GetMusic());
                                        break;
                                    case 5:
                                        Kasutajaliides.SetOption("sfx", mootor.GetSfx());
                                        break;
                                }
                                menu.tempSelect = 0;
                            }
                            break;
                        #endregion
                        #region Help and Credits
                        case Menu.HelpIntValue:
                        case Menu.CreditsIntValue:
                            menu.SetNewState(Menu.MainmenuIntValue, 0);
                            break;
                        #endregion
                        #region multiplayer
                        case Menu.MultiplayerIntValue:
                            switch (menu.menuArraySelected)
                            {
                                // Create: the listener waits for the opponent on its own thread.
                                case 0:
                                    CreateServer();
                                    ChangeGraphics();
                                    menu.SetNewState(Menu.MultiplayerWaitPlayerIntValue, 3);
                                    break;
                                case 1:
                                    menu.SetNewState(Menu.MultiplayerJoinIntValue, 2);
                                    break;
                                case 3:
                                    menu.SetNewState(Menu.MainmenuIntValue, 0);
                                    break;
                            }
                            break;
                        case Menu.MultiplayerWaitPlayerIntValue:
                            StopServer();
                            ChangeGraphicsBack();
                            menu.SetNewState(Menu.MultiplayerIntValue, 0);
                            break;
                        case Menu.MultiplayerJoinIntValue:
                            switch (menu.menuArraySelected)
                            {
                                // Expects "address:port", or does nothing without a whole number
                                // after the colon; the join thread moves the state on once it is
                                // connected.
                                case 2:
                                    string[] getServer = ipPort.Split(':');
                                    if (getServer.Length < 2 || !int.TryParse(getServer[1], out serverPort))
                                    {
                                        break;
                                    }
                                    serverIp = getServer[0];
                                    JoinToServer();
                                    ChangeGraphics();
                                    menu.menuArraySelected = 0;
                                    break;
                                case 3:
                                    ChangeGraphicsBack();
                                    menu.SetNewState(Menu.MultiplayerIntValue, 0);
                                    break;
                            }
                            break;
                        case Menu.MultiplayerGameOverIntValue:
                            ChangeGraphicsBack();
                            menu.SetNewState(Menu.MainmenuIntValue, 0);
                            break;
                        #endregion
                    }
                }
                #endregion

                #region Typing
                // The name on Game Over takes A to Z, the join screen digits, '.' and ':'.
                if (state == Menu.GameoverIntValue || state == Menu.MultiplayerJoinIntValue)
                {
                    foreach (Keys keys in newState.GetPressedKeys())
                    {
                        if (oldState.IsKeyDown(keys))
                        {
                            continue;
                        }
                        string typed = state == Menu.GameoverIntValue ? name : ipPort;
                        if (keys == Keys.Back)
                        {
                            if (typed.Length > 0)
                            {
                                typed = typed.Remove(typed.Length - 1, 1);
                            }
                        }
                        else if (state == Menu.GameoverIntValue && character.Contains(keys.ToString()))
                        {
                            typed += keys.ToString();
                        }
                        else if (state == Menu.MultiplayerJoinIntValue && ipPortArray.Contains(mootor.FormatChar(keys.ToString())))
                        {
                            typed += mootor.FormatChar(keys.ToString());
                        }
                        if (state == Menu.GameoverIntValue)
                        {
                            name = typed;
                        }
                        else
                        {
                            ipPort = typed;
                        }
                    }
                }
                #endregion
            }

            // A limit of 0 shows as "never" in the options menu.
            scoreLimitString = mootor.GetScoreLimit() == 0 ? "never" : "" + mootor.GetScoreLimit();

            #region Menu effects
            // Every 5 ticks the highlight moves one step between 117 and 255; full while editing.
            menu.buttonTime++;
            if (menu.buttonTime % 5 == 0)
            {
                if (menu.tempSelect == 0)
                {
                    if (menu.rgb < 255 && menu.fadingIn)
                    {
                        menu.rgb += 1;
                    }
                    else
                    {
                        menu.fadingIn = false;
                    }
                    if (menu.rgb > 117 && !menu.fadingIn)
                    {
                        menu.rgb -= 1;
                    }
                    else
                    {
                        menu.fadingIn = true;
                    }
                }
                else
                {
                    menu.rgb = 255;
                }
            }
            #endregion

            oldState = newState;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            spriteBatch.Begin();
            spriteBatch.Draw(boardBackground, new Vector2(0, 0), Color.White);

            int state = menu.GetState();
            bool multiplayer = state == Menu.MultiplayerPlayingIntValue || state == Menu.MultiplayerGameOverIntValue;
            if (state == Menu.PauseIntValue || state == Menu.GameoverIntValue || state == Menu.PlayingIntValue || multiplayer)
            {
                // Board cells are 24 px, with the grid origin at (21, 22).
                spriteBatch.Draw(boardGrid, new Vector2(21, 22), Color.White);
                spriteBatch.Draw(boardNext, new Vector2(322, 22), Color.White);
                if (multiplayer)
                {
                    spriteBatch.Draw(boardGrid, new Vector2(500, 22), Color.White);
                }

                #region tetrisShape
                for (int i = 0; i < klotsid.current_block.GetLength(0); i++)
                {
                    if (mootor.GetCheatLine() == 1)
                    {
                        // Cheat joon
                        spriteBatch.Draw(cheatLine, new Vector2((klotsid.current_block[i, 0] * 24) + 21, 22), Color.White);
                    }
                    spriteBatch.Draw(blockColors[klotsid.currentBlockColor], new Vector2((klotsid.current_block[i, 0] * 24) + 21, (klotsid.current_block[i, 1] * 24) + 22), Color.White);
                }
                #endregion

                #region Board
                for (int i = 0; i < board.GetLength(0); i++)
                {
                    int gray = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        if (board[i, j] == 1)
                        {
                            gray++;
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
                        if (mootor.GetSfx() == 1)
                        {
                            line.Play(0.03f, 0, 0);
                        }
                        // Liigutab ülemised ühe võrra alla
                        for (int row = i - 1; row >= 0; row--)
                        {
                            for (int column = 0; column < board.GetLength(1); column++)
                            {
                                while (klotsid.CanGrayMove(row, column, board))
                                {
                                    board[row, column] = 0;
                                    board[row + 1, column] = 1;
                                }
                            }
                        }
                        lines++;
                        // Combo: clears within 3 ticks of each other add 125, 150 and 175 more.
                        if (comboTime < 3)
                        {
                            switch (comboLines)
                            {
                                case 1:
                                    score += 125;
                                    comboLines++;
                                    gameInfoText = "+225";
                                    break;
                                case 2:
                                    score += 150;
                                    comboLines++;
                                    gameInfoText = "+375";
                                    break;
                                case 3:
                                    score += 175;
                                    comboTime = 3;
                                    gameInfoText = "+550";
                                    break;
                            }
                        }
                        else
                        {
                            score += 100;
                            comboTime = 0;
                            comboLines = 1;
                            gameInfoText = "+100";
                        }
                        gameInfoY = 228;
                        gameInfoTextAlpha = 255;
                    }
                }
                #endregion

                #region Info
                // In the 810-wide window the values stay beside the left board.
                int right = multiplayer ? GraphicsDevice.Viewport.Width / 2 + 30 : GraphicsDevice.Viewport.Width - 30;
                string[] infoNames = { "Time", "Level", "Lines", "Score" };
                string[] infoValues = { text, mootor.GetLevel().ToString(), lines.ToString(), score.ToString() };
                for (int i = 0; i < infoNames.Length; i++)
                {
                    spriteBatch.DrawString(font, infoNames[i], new Vector2(280, 141 + (i * 30)), Color.Black);
                    alignRight(right, 141 + (i * 30), infoValues[i], font, Color.Black);
                }

                #region hiscore
                // The top ten appear in single-player play.
                if (state == Menu.PlayingIntValue)
                {
                    spriteBatch.Draw(hiscoreBg, new Vector2(GraphicsDevice.Viewport.Width - 192, 307), Color.White);
                    for (int i = 0; i < hiscore_scores.Length && i < 10; i++)
                    {
                        spriteBatch.DrawString(fontSmall, hiscore_names[i] ?? "", new Vector2(281, 307 + (i * 20)), Color.Black);
                        alignRight(GraphicsDevice.Viewport.Width - 30, 307 + (i * 20), hiscore_scores[i].ToString(), fontSmall, Color.Black);
                    }
                }
                #endregion

                centerText(240, 21, gameInfoY, gameInfoText, font, new Color(0, 0, 0, gameInfoTextAlpha));
                #endregion

                #region Next block
                // Klotsid.x and Klotsid.y centre the next piece in its box.
                for (int i = 0; i < klotsid.next_block.GetLength(0); i++)
                {
                    spriteBatch.Draw(blockColors[klotsid.nextBlockColor], new Vector2((klotsid.next_block[i, 0] - 4) * 24 + 324 + klotsid.x, (klotsid.next_block[i, 1] - 4) * 24 + 120 + klotsid.y), Color.White);
                }
                #endregion
            }

            #region Display opponent
            if (multiplayer)
            {
                for (int i = 0; i < vastaseBoard.GetLength(0); i++)
                {
                    for (int j = 0; j < vastaseBoard.GetLength(1); j++)
                    {
                        if (vastaseBoard[i, j] == 1)
                        {
                            spriteBatch.Draw(blockGray, new Vector2((j * 24) + 500, (i * 24) + 22 + grayY), Color.Red);
                        }
                    }
                }
            }
            #endregion

            #region Menus
            // Every state but the two playing states draws the overlay and its menu.
            if (state != Menu.PlayingIntValue && state != Menu.MultiplayerPlayingIntValue)
            {
                spriteBatch.Draw(pauseBg, new Vector2(0, 0), Color.White);

                switch (state)
                {
                    case Menu.MainmenuIntValue:
                        drawTitle("T nagu Tetris");
                        // Blank entries keep the index positions the Enter and Escape handlers use.
                        menu.menuArray = new string[7] { "Single player", "Multiplayer", "Options", "Help", "Credits", "", "Quit" };
                        break;
                    case Menu.PauseIntValue:
                        drawTitle("Paused");
                        menu.menuArray = new string[5] { "Resume", "Restart", "Main menu", "", "Quit" };
                        break;
                    case Menu.GameoverIntValue:
                        drawTitle("GAME OVER");
                        menu.menuArray = new string[4] { "Restart", "Main menu", "", "Quit" };
                        drawText(300, "Please enter your name:\n" + name);
                        break;
                    case Menu.OptionsIntValue:
                        drawTitle("Options");
                        menu.menuArray = new string[7] {
                            "Starting level <" + mootor.GetLevel() + ">",
                            "Next level limit <" + scoreLimitString + ">",
                            "Show where block falls <" + Kasutajaliides.OnOff(mootor.GetCheatLine()) + ">",
                            "Music <" + Kasutajaliides.OnOff(mootor.GetMusic()) + ">",
                            "Sound effects <" + Kasutajaliides.OnOff(mootor.GetSfx()) + ">",
                            "",
                            "Back"};
                        break;
                    case Menu.HelpIntValue:
                        drawTitle("Help");
                        drawText(250, "Left / Right: move\nUp: turn\nDown: drop faster\nSpace: drop at once\nEscape: pause");
                        menu.menuArray = new string[8] { "", "", "", "", "", "", "", "Back" };
                        break;
                    case Menu.CreditsIntValue:
                        drawTitle("Credits");
                        drawText(250, "T nagu Tetris");
                        menu.menuArray = new string[8] { "", "", "", "", "", "", "", "Back" };
                        break;
                    case Menu.MultiplayerIntValue:
                        drawTitle("Multiplayer");
                        menu.menuArray = new string[4] { "Create", "Join", "", "Back" };
                        break;
                    case Menu.MultiplayerWaitPlayerIntValue:
                    case Menu.MultiplayerReadyIntValue:
                        drawTitle("Multiplayer");
                        drawText(200, "Waiting for opponent...");
                        menu.menuArray = state == Menu.MultiplayerReadyIntValue ? new string[0] : new string[4] { "", "", "", "Back" };
                        break;
                    case Menu.MultiplayerJoinIntValue:
                        drawTitle("Multiplayer");
                        drawText(150, "Enter IP and Port (ip:port):\n<" + ipPort + ">");
                        menu.menuArray = new string[4] { "", "", "Join", "Back" };
                        break;
                    case Menu.MultiplayerGameOverIntValue:
                        drawTitle("GAME OVER");
                        menu.menuArray = new string[1] { "Main menu" };
                        break;
                }
                menu.Draw(spriteBatch, font);
            }
            #endregion

            spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Moves the current block by one cell when it can go there; true when it moved.
        /// </summary>
        bool MoveBlock(int x, int y)
        {
            string direction = y == 1 ? "down" : (x < 0 ? "left" : "right");
            if (!klotsid.CanMove(direction, klotsid.current_block, board))
            {
                return false;
            }
            for (int i = 0; i < klotsid.current_block.GetLength(0); i++)
            {
                klotsid.current_block[i, 0] += x;
                klotsid.current_block[i, 1] += y;
            }
            if (y == 1)
            {
                klotsid.didBlockMove = true;
            }
            return true;
        }

        /// <summary>
        /// Turns the block 90 degrees about its first cell: each offset (dx, dy) becomes (-dy, dx).
        /// The turn is made whole or not at all; there is no wall kick.
        /// </summary>
        void Rotate()
        {
            int x_pos = klotsid.current_block[0, 0];
            int y_pos = klotsid.current_block[0, 1];
            int[,] rotated = new int[4, 2];
            for (int i = 0; i < 4; i++)
            {
                rotated[i, 0] = x_pos - (klotsid.current_block[i, 1] - y_pos);
                rotated[i, 1] = y_pos + (klotsid.current_block[i, 0] - x_pos);
                if (rotated[i, 0] < 0 || rotated[i, 1] < 0 || rotated[i, 0] > 9 || rotated[i, 1] > 19 || board[rotated[i, 1], rotated[i, 0]] == 1)
                {
                    return;
                }
            }
            klotsid.current_block = rotated;
        }

        /// <summary>
        /// Acts at once on a new press; a held key repeats once keyTimer passes 50. Each first
        /// press sets keyTimer to -300.
        /// </summary>
        void RepeatKey(Keys key, KeyboardState newState, Action action)
        {
            if (!oldState.IsKeyDown(key))
            {
                action();
                keyTimer = -300;
            }
            if (oldState.IsKeyDown(key) && keyTimer > 50)
            {
                action();
                keyTimer = 0;
            }
            keyTimer++;
        }

        void MenuKey(string direction)
        {
            if (menu.tempSelect == 0)
            {
                menu.MenuMove(direction);
            }
            else
            {
                menu.ChangeOption(direction);
            }
        }

        /// <summary>
        /// A screen's title with its drop shadow; it slides with the menu at a fifth of its speed
        /// and fades with it.
        /// </summary>
        void drawTitle(string title)
        {
            centerText(graphics.PreferredBackBufferWidth, (int)(menu.menuOffset * 0.2) + 3, 83, title, fontBig, Color.Black * menu.alpha);
            centerText(graphics.PreferredBackBufferWidth, (int)(menu.menuOffset * 0.2), 80, title, fontBig, Color.White * menu.alpha);
        }

        void drawText(int y, string text)
        {
            centerText(graphics.PreferredBackBufferWidth, (int)(menu.menuOffset * 0.2) + 2, y + 2, text, font, Color.Black * menu.alpha);
            centerText(graphics.PreferredBackBufferWidth, (int)(menu.menuOffset * 0.2), y, text, font, Color.White * menu.alpha);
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
            spriteBatch.DrawString(font, text, new Vector2(right - textOffset.X, top), color);
        }

        /// <summary>
        /// Starts a round: reloads the high scores (highest first) and the options, then clears
        /// the board and counters. The network threads call it too when a match starts.
        /// </summary>
        void newGame()
        {
            hiscore_names = highscore.ReadHiScoreNames();
            hiscore_scores = highscore.ReadHiScoreScores();
            Array.Sort(hiscore_scores, hiscore_names);
            Array.Reverse(hiscore_scores);
            Array.Reverse(hiscore_names);

            mootor.LoadOptions();
            dropSpeed = 1000 - (mootor.GetLevel() * 50);
            time = 0;
            score = 0;
            lines = 0;
            gameInfoY = 228;
            board = new int[20, 10];
            boardString = new string('0', 200);
            vastaseBoard = new int[20, 10];
            klotsid.blockDownTime = 0;
            klotsid.didBlockMove = false;
            klotsid.next_block = new int[4, 2];
            klotsid.current_block = new int[4, 2];
            klotsid.generateFromBlocks();
            menu.SetState(Menu.PlayingIntValue, 0);
            musicState = 0;
        }

        /// <summary>
        /// Widens the window to 810 to fit both boards.
        /// </summary>
        void ChangeGraphics()
        {
            graphics.PreferredBackBufferWidth = 810;
            graphics.ApplyChanges();
        }

        void ChangeGraphicsBack()
        {
            graphics.PreferredBackBufferWidth = 470;
            graphics.ApplyChanges();
        }

        void JoinToServer()
        {
            new Thread(new ThreadStart(JoinTo)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Connects, answers the server's "True" and then, in step with the server, receives its
        /// board before sending its own, until the round ends on either side.
        /// </summary>
        void JoinTo()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                ip = new IPEndPoint(IPAddress.Parse(serverIp), serverPort);
                socket.Connect(ip);
                menu.SetState(Menu.MultiplayerReadyIntValue, 0);
                byte[] data = new byte[1024];
                int received = socket.Receive(data);
                if (Encoding.ASCII.GetString(data, 0, received).Equals("True") && ready)
                {
                    newGame();
                    menu.SetState(Menu.MultiplayerPlayingIntValue, 0);
                }
                socket.Send(Encoding.ASCII.GetBytes(ready.ToString()));
                while (menu.GetState() == Menu.MultiplayerPlayingIntValue)
                {
                    received = socket.Receive(data);
                    if (received == 0)
                    {
                        break;
                    }
                    OpponentBoard(Encoding.ASCII.GetString(data, 0, received));
                    socket.Send(Encoding.ASCII.GetBytes(boardString));
                }
            }
            catch (Exception)
            {
                // A bad address, a refused connection or a lost one ends here.
            }
            EndRound();
            socket.Close();
        }

        void CreateServer()
        {
            new Thread(new ThreadStart(HandleServer)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the listener when the host leaves the waiting screen, which ends its Accept.
        /// </summary>
        void StopServer()
        {
            socket.Close();
        }

        /// <summary>
        /// Listens on every interface at the options' port, sends "True" to the opponent that
        /// connects and, once it answers, sends its board before reading the opponent's.
        /// </summary>
        void HandleServer()
        {
            ip = new IPEndPoint(IPAddress.Any, Kasutajaliides.GetOption("port"));
            Socket listener = socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Socket client = null;
            try
            {
                listener.Bind(ip);
                listener.Listen(10);
                client = listener.Accept();
                menu.SetState(Menu.MultiplayerReadyIntValue, 0);
                client.Send(Encoding.ASCII.GetBytes("True"));
                byte[] data = new byte[1024];
                int received = client.Receive(data);
                if (Encoding.ASCII.GetString(data, 0, received).Equals("True") && ready)
                {
                    newGame();
                    menu.SetState(Menu.MultiplayerPlayingIntValue, 0);
                }
                while (menu.GetState() == Menu.MultiplayerPlayingIntValue)
                {
                    client.Send(Encoding.ASCII.GetBytes(boardString));
                    received = client.Receive(data);
                    if (received == 0)
                    {
                        break;
                    }
                    OpponentBoard(Encoding.ASCII.GetString(data, 0, received));
                }
            }
            catch (Exception)
            {
                // A closed listener or a lost connection ends here.
            }
            EndRound();
            client?.Close();
            listener.Close();
        }

        /// <summary>
        /// A round still running when the connection ends was ended by the other side: this side
        /// ends on MultiplayerGameOver too.
        /// </summary>
        void EndRound()
        {
            if (menu.GetState() == Menu.MultiplayerPlayingIntValue)
            {
                menu.SetState(Menu.MultiplayerGameOverIntValue, 0);
            }
        }

        /// <summary>
        /// Reads the first 200 characters of a received board, row-major, into vastaseBoard;
        /// shorter strings are ignored.
        /// </summary>
        void OpponentBoard(string stringData)
        {
            if (stringData == null || stringData.Length < 200)
            {
                return;
            }
            int[,] received = new int[20, 10];
            for (int i = 0; i < 200; i++)
            {
                received[i / 10, i % 10] = stringData[i] == '1' ? 1 : 0;
            }
            vastaseBoard = received;
        }
    }
}
