/*
 * Holds the menu's shared static state and the two input actions that change it. menuMove moves
 * the highlighted entry of menuArray up or down, wrapping at the ends. changeOption edits the
 * setting chosen by tempSelect directly in Game1's static fields, and nothing here writes those
 * changes to the options file.
 */
using Microsoft.Xna.Framework;
using System.Net.Sockets;


namespace WindowsGame1.Klassid
{
    class Menu
    {
        public static Game1.State newMenuState;
        public static int rgb = 117;
        public static bool fadingIn = false;
        public static int buttonTime = 0;
        public static float menuOffset = 1f;
        public static bool menuRun = false;
        /// <summary>
        /// Lists the menu entries in display order; an empty string is a gap that menuMove never
        /// leaves selected.
        /// </summary>
        public static string[] menuArray;
        
        public static Color color;
        public static int menuArraySelected = 0;
        /// <summary>
        /// Chooses the setting changeOption edits: 1 Game1.level, 2 scoreLimit, 3 showCheatLine, 4
        /// music, 5 sfx. Any other value changes nothing.
        /// </summary>
        public static int tempSelect = 0;

        /// <summary>
        /// Moves one step in the given direction, wrapping between the first and last entry, then
        /// calls itself again while the entry it lands on is empty. With four entries and entry 3
        /// selected, "down" lands on 0. menuArray must hold at least one non-empty entry, because
        /// the recursion only stops on one. Strings other than "up" and "down" do nothing.
        /// </summary>
        public static void menuMove(string direction)
        {
            if (direction == "down")
            {
                if (menuArraySelected == menuArray.GetLength(0) - 1)
                {
                    menuArraySelected = 0;
                }
                else
                {
                    menuArraySelected++;
                }

                if (menuArray[menuArraySelected] == "")
                {
                    menuMove("down");
                }
            }
            if (direction == "up")
            {
                if (menuArraySelected == 0)
                {
                    menuArraySelected = menuArray.GetLength(0) -1 ;
                }
                else
                {
                    menuArraySelected--;
                }
                if (menuArray[menuArraySelected] == "")
                {
                    menuMove("up");
                }
            }
        }

        public static void changeOption(string direction)
        {
            switch (tempSelect)
            {
                case 1:
                    // The level cycles through 0 to 20: up from 20 gives 0, and down from 0 gives
                    // 20.
                    if (direction == "up")
                    {
                        if (Game1.level < 20)
                        {
                            Game1.level++;
                        }
                        else
                        {
                            Game1.level = 0;
                        }
                    }
                    if (direction == "down")
                    {
                        if (Game1.level > 0)
                        {
                            Game1.level--;
                        }
                        else
                        {
                            Game1.level = 20;
                        }
                    }
                    break;
                case 2:
                    // The score limit moves in steps of 100 between 0 and 50000 and wraps at both
                    // ends, so up from 50000 gives 0 and down from 0 gives 50000.
                    if (direction == "up")
                    {
                        if (Game1.scoreLimit < 50000)
                        {
                            Game1.scoreLimit += 100;
                        }
                        else
                        {
                            Game1.scoreLimit = 0;
                        }
                    }
                    if (direction == "down")
                    {
                        if (Game1.scoreLimit > 0)
                        {
                            Game1.scoreLimit -= 100;
                        }
                        else
                        {
                            Game1.scoreLimit = 50000;
                        }
                    }
                    break;
                case 3:
                    // Cases 3 to 5 flip a 0/1 flag whatever the direction, and any nonzero value
                    // becomes 0.
                    if (Game1.showCheatLine == 0)
                    {
                        Game1.showCheatLine = 1;
                    }
                    else
                    {
                        Game1.showCheatLine = 0;
                    }
                    break;
                case 4:
                    if (Game1.music == 0)
                    {
                        Game1.music = 1;
                    }
                    else
                    {
                        Game1.music = 0;
                    }
                    break;
                case 5:
                    if (Game1.sfx == 0)
                    {
                        Game1.sfx = 1;
                    }
                    else
                    {
                        Game1.sfx = 0;
                    }
                    break;
            }
        }

    }
}
