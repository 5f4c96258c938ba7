/*
 * Holds the seven tetromino templates, deals the current and next pieces from them at random, and
 * tests whether a piece or a single board cell can move. Piece cells are stored as {column, row}
 * pairs, while the board is indexed [row, column] with 1 marking an occupied cell.
 * generateFromBlocks advances the pieces: its first call fills both slots, and later calls promote
 * next to current and draw a new next. CanMove and CanGrayMove only read their arguments and
 * change no fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TnaguTetris
{
    class Klotsid
    {
        /// <summary>
        /// Seven shapes of four cells each, stored as {column, row}; row order matches blockNames,
        /// and the chosen row index is what gets stored in currentBlockColor and nextBlockColor.
        /// Every shape's first cell has a nonzero column, which generateFromBlocks relies on.
        /// </summary>
        public int[,,] blocks = new int[,,]{
        {{5,1},{4,0},{5,0},{6,0}},//T
        {{5,1},{4,1},{5,0},{6,0}},//S
        {{5,1},{4,0},{5,0},{6,1}},//Z
        {{5,1},{5,0},{5,2},{5,3}},//I
        {{4,1},{4,0},{4,2},{5,2}},//L
        {{5,1},{5,0},{5,2},{4,2}},//J
        {{4,0},{5,0},{4,1},{5,1}}//O
        };
        public string[] blockNames = { "T", "S", "Z", "I", "L", "J", "O" };
        public int[,] current_block = new int[4,2];
        public int[,] next_block = new int[4,2];
        private Random myRandom = new Random();
        public string nextBlockName;
        public int blockDownTime = 0;
        public bool didBlockMove = false;
        public int currentBlockColor;
        public int nextBlockColor;
        public int x = 0;
        public int y = 0;

        public int RandomNumber(int min, int max)
        {
            // Random.Next excludes max, so RandomNumber(0, 7) yields 0 to 6, one value per shape.
            return myRandom.Next(min, max);
        }

        public void generateFromBlocks()
        {
            // A zero column in next_block's first cell means no piece has been dealt yet, since no
            // template starts at column 0; that case fills both slots in one call.
            if (next_block[0, 0] == 0)
            {
                int rnd = RandomNumber(0, blocks.GetLength(0));
                nextBlockColor = rnd;
                nextBlockName = blockNames[rnd];
                for (int i = 0; i < blocks.GetLength(1); i++)
                {
                    next_block[i, 0] = blocks[rnd, i, 0];
                    next_block[i, 1] = blocks[rnd, i, 1];
                }

                rnd = RandomNumber(0, blocks.GetLength(0));
                currentBlockColor = rnd;
                for (int j = 0; j < blocks.GetLength(1); j++)
                {
                    current_block[j, 0] = blocks[rnd, j, 0];
                    current_block[j, 1] = blocks[rnd, j, 1];
                }
            }
            else
            {
                // Cell values are copied element by element, so current_block never shares storage
                // with next_block or the templates.
                currentBlockColor = nextBlockColor;
                for (int i = 0; i < next_block.GetLength(0); i++)
                {
                    current_block[i, 0] = next_block[i, 0];
                    current_block[i, 1] = next_block[i, 1];
                }

                int rnd = RandomNumber(0, blocks.GetLength(0));
                nextBlockColor = rnd;
                nextBlockName = blockNames[rnd];
                for (int j = 0; j < blocks.GetLength(1); j++)
                {
                    next_block[j, 0] = blocks[rnd, j, 0];
                    next_block[j, 1] = blocks[rnd, j, 1];
                }
            }

            switch (nextBlockName)
            {
                case "T":
                case "S":
                case "Z":
                    x = 0;
                    y = 24;
                    break;
                case "L":
                    x = 12;
                    y = 12;
                    break;
                case "J":
                    x = 12;
                    y = 12;
                    break;
                case "O":
                    x = 12;
                    y = 24;
                    break;
                case "I":
                    x = 0;
                    y = 0;
                    break;
            }
        }

        /// <summary>
        /// True only when cell [i, j] is occupied, row i is neither the board's last row nor row
        /// 19, and the cell directly below is empty; the bound check comes first so board[i + 1, j]
        /// stays inside the array. With board[5, 3] = 1 and board[6, 3] = 0 the result is true.
        /// </summary>
        public bool CanGrayMove(int i, int j, int[,] board)
        {
            if (board[i, j] == 1)
            {
                if (board.GetLength(0) - 1 > i)
                {
                    if (board[i + 1, j] == 1)
                    {

                        return false;
                    }
                }
                else
                {
                    return false;
                }

                if(i == 19){

                    return false;
                }

                return true;
            }

            return false;

        }

        public bool CanMove(string direction, int[,] current_block, int[,] board)
        {

            
            // Each cell is tested against the wall before the board lookup, so the neighbour index
            // never leaves columns 0 to 9 or rows 0 to 19; the first blocked cell returns false,
            // and an unrecognised direction string passes every cell and returns true.
            for (int i = 0; i < current_block.GetLength(0); ++i)
            {

                if (direction == "left")
                {
                    if (current_block[i, 0] == 0)
                    {
                        return false;
                    }

                    if (board[current_block[i, 1], current_block[i, 0] - 1] == 1)
                    {
                        return false;
                    }
                }


                if (direction == "right")
                {

                    if (current_block[i, 0] == 9)
                    {
                        return false;
                    }

                    if (board[current_block[i, 1], current_block[i, 0] + 1] == 1)
                    {
                        return false;
                    }
                }


                if (direction == "down")
                {

                    if (current_block[i, 1] == 19)
                    {
                        return false;
                    }

                    if (board[current_block[i, 1] + 1, current_block[i, 0]] == 1)
                    {
                        return false;
                    }


                }


            }


            return true;
        }


    }
}
