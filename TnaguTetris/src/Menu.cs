/*
 * Keeps the menu's screen state and item list, moves the highlighted item, edits game options
 * through Mootor, and draws the items with a slide-out fade when switching screens. A state change
 * goes through SetNewState, which only queues the target and starts the animation; Draw advances
 * the animation on each call and, once the text is far off screen, calls SetState to apply it. The
 * current and pending states are static, so every Menu instance shares them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace TnaguTetris
{
    class Menu
    {
        public enum State
        {
            Mainmenu = 1, 
            Pause = 2,
            Gameover = 3,
            Playing = 4,
            Options = 5,
            Credits = 6,
            Multiplayer = 7,
            MultiplayerWaitPlayer = 8,
            MultiplayerJoin = 9,
            MultiplayerReady = 10,
            MultiplayerPlaying = 11,
            Help = 12,
            MultiplayerGameOver = 13
        };
            /// <summary>
            /// Each constant equals the State member of the same name, giving constant int values
            /// for code that works with the integer form; changing one side means changing the
            /// other.
            /// </summary>
            public const int MainmenuIntValue = 1;
            public const int PauseIntValue = 2;
            public const int GameoverIntValue = 3;
            public const int PlayingIntValue = 4;
            public const int OptionsIntValue = 5;
            public const int CreditsIntValue = 6;
            public const int MultiplayerIntValue = 7;
            public const int MultiplayerWaitPlayerIntValue = 8;
            public const int MultiplayerJoinIntValue = 9;
            public const int MultiplayerReadyIntValue = 10;
            public const int MultiplayerPlayingIntValue = 11;
            public const int HelpIntValue = 12;
            public const int MultiplayerGameOverIntValue = 13;
        


        Mootor mootor;
        /// <summary>
        /// Static and volatile, so all instances share the pending and current screen and a write
        /// on one thread is seen by reads on another. Both start as the default State, which is 0
        /// and names no screen.
        /// </summary>
        public static volatile Menu.State newMenuState = new Menu.State();
        public static volatile Menu.State menuState = new Menu.State();
        /// <summary>
        /// Empty-string entries are spacer rows: Draw leaves a gap for them and selection skips
        /// over them.
        /// </summary>
        public string[] menuArray;
        public Color color;
        public int rgb = 117;
        public float alpha = 1;
        public bool fadingIn = false;
        public int buttonTime = 0;
        public float menuOffset = 1;
        public bool run = false;
        public int menuArraySelected = 0;
        public int tempMenuArraySelected = 0;
        public int tempSelect = 0;

        public Menu(Mootor mootorO)
        {
            mootor = mootorO;
        }

        /// <summary>
        /// Selection wraps at both ends, and landing on a spacer recurses one more step in the same
        /// direction. With items {"Play", "", "Quit"} and item 0 selected, down moves to 1, finds
        /// the spacer and moves on to 2; down again wraps to 0.
        /// </summary>
        public void MenuMove(string direction)
        {

            if (menuArray.GetLength(0) != 0)
            {
                if (direction == "down")
                {
                    if (menuArraySelected == menuArray.GetLength(0) - 1)
                    {
                        menuArraySelected = 0;
                    }
                    else menuArraySelected += 1;

                    if (menuArray[menuArraySelected] == "")
                    {
                        MenuMove("down");
                    }

                }

                if (direction == "up")
                {
                    if (menuArraySelected == 0)
                    {
                        menuArraySelected = menuArray.GetLength(0) - 1;
                    }
                    else menuArraySelected -= 1;

                    if (menuArray[menuArraySelected] == "")
                    {
                        MenuMove("up");
                    }
                }


            }

        }

 

        /// <summary>
        /// tempSelect picks the option being edited, counted from 1 by menu row. Level steps by 1
        /// within 0 to 20 and score limit by 100 within 0 to 50000, each wrapping past its end, so
        /// up from level 20 gives 0; cheat line, music and sound effects toggle between 0 and 1
        /// whatever the direction, and any other tempSelect changes nothing.
        /// </summary>
        public void ChangeOption(string direction)
        {
            switch (tempSelect){
                case 1:
                    if (direction == "up")
                    {
                        if (mootor.GetLevel() < 20)
                        {
                            mootor.SetLevel(mootor.GetLevel() + 1);
                        }
                        else mootor.SetLevel(0);
                    }

                    if (direction == "down")
                    {
                        if (mootor.GetLevel() > 0)
                        {
                            mootor.SetLevel(mootor.GetLevel() - 1);
                        }
                        else mootor.SetLevel(20);

                    }

                    break;


                case 2:
                    if (direction == "up")
                    {
                        if (mootor.GetScoreLimit() < 50000)
                        {
                            mootor.SetScoreLimit(mootor.GetScoreLimit() + 100);
                        }
                        else mootor.SetScoreLimit(0);
                    }

                    if (direction == "down")
                    {
                        if (mootor.GetScoreLimit() > 0)
                        {
                            mootor.SetScoreLimit(mootor.GetScoreLimit() - 100);
                        }
                        else mootor.SetScoreLimit(50000);

                    }
                    break;


                case 3:
                    if (mootor.GetCheatLine() == 0)
                    {
                        mootor.SetCheatLine(1);
                    }
                    else mootor.SetCheatLine(0);

                    break;


                case 4:
                    if (mootor.GetMusic() == 0)
                    {
                        mootor.SetMusic(1);
                    }
                    else mootor.SetMusic(0);

                    break;


                case 5:
                    if (mootor.GetSfx() == 0)
                    {
                        mootor.SetSfx(1);
                    }
                    else mootor.SetSfx(0);

                    break;

            }
            
            
        }


        
        

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            if (run == true)
            {
                // The offset grows by 18% per call from 1, so the slide accelerates geometrically;
                // with an 800-pixel back buffer it first exceeds 10800 on the 57th call, after
                // alpha has already reached 0 on the 40th.
                if (menuOffset == 0)
                {
                    menuOffset = 1;
                }
                menuOffset += menuOffset * 0.18f;

                alpha -= 0.025f;
                if (alpha < 0) alpha = 0;


                // Only when the text is far off screen is the queued state applied and alpha
                // restored, so the new screen's items appear at full opacity; the next call's else
                // branch puts the offset back to 0.
                if (menuOffset > Game1.graphics.PreferredBackBufferWidth + 10000)
                {
                    run = false;
                    alpha = 1;
                    SetState((int)newMenuState, tempMenuArraySelected);
                }
            }
            else menuOffset = 0;

            if (menuArray.GetLength(0) != 0)
            {
                for (int i = 0; i < menuArray.GetLength(0); i++)
                {
                    if (menuArray[i] != "")
                    {
                        color = new Color(255, 255, 255) * alpha;
                        if (menuArraySelected == i)
                        {
                            color = new Color(rgb, rgb, 0)  * alpha;
                        }

                        


                        // Black shadow copy 2 pixels right of and below the main text; multiplying
                        // a colour by alpha scales every channel, which is what fades the text.
                        spriteBatch.DrawString(font, menuArray[i], new Vector2((int)((2 * menuOffset) + 22), 182 + i * 25), new Color(0, 0, 0) * alpha);

                        // With no option being edited every row uses its normal colour; while one
                        // is edited, only row tempSelect - 1 keeps it and the rest are dimmed to
                        // DarkKhaki.
                        if (tempSelect == 0)
                        {
                            spriteBatch.DrawString(font, menuArray[i], new Vector2((int)((2 * menuOffset) + 20), 180 + i * 25), color);
                        }
                        else
                        {
                            if (tempSelect == i + 1)
                            {
                                spriteBatch.DrawString(font, menuArray[i], new Vector2((int)((2 * menuOffset) + 20), 180 + i * 25), color);
                            }
                            else
                            {
                                spriteBatch.DrawString(font, menuArray[i], new Vector2((int)((2 * menuOffset) + 20), 180 + i * 25), Color.DarkKhaki * alpha);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues a screen change instead of applying it; Draw passes these values to SetState when
        /// the slide-out finishes.
        /// </summary>
        public void SetNewState(int state, int select)
        {
            newMenuState = (Menu.State)state;
            tempMenuArraySelected = select;
            run = true;
        }
        public int GetState()
        {
            return (int)menuState;
        }
        /// <summary>
        /// Applies a state at once without animation and sets the given selected row.
        /// </summary>
        public void SetState(int state, int select)
        {
            menuArraySelected = select;
            menuState = (Menu.State)state;
        }


    }
}
