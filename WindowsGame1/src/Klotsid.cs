/*
 * Supplies falling pieces and the movement checks for a board indexed [row, column].
 * generateFromBlocks fills current_block and next_block from the seven shapes in blocks, records
 * each shape's index in Game1 as its colour, and promotes the previewed piece to current. CanMove
 * tests whether every cell of a piece can shift one step, and CanGrayMove tests one board cell for
 * room below it.
 */
namespace WindowsGame1
{
    static class Klotsid
    {
        /// <summary>
        /// Each of the 7 shapes is four cells given as {column, row}. Every shape's first cell is
        /// in column 5, which generateFromBlocks relies on.
        /// </summary>
        public static int[,,] blocks = new int[7, 4, 2] { 
                            { { 5, 1 }, { 4, 0 }, { 5, 0 }, { 6, 0 } },
                            { { 5, 1 }, { 4, 1 }, { 5, 0 }, { 6, 0 } },
                            { { 5, 1 }, { 4, 0 }, { 5, 0 }, { 6, 1 } }, 
                            { { 5, 1 }, { 5, 0 }, { 5, 2 }, { 5, 3 } },
                            { { 5, 1 }, { 5, 0 }, { 5, 2 }, { 6, 2 } }, 
                            { { 5, 1 }, { 5, 0 }, { 5, 2 }, { 4, 2 } }, 
                            { { 5, 0 }, { 6, 0 }, { 5, 1 }, { 6, 1 } } 
                        };
        public static int[,] current_block = new int[4, 2];
        public static int[,] next_block = new int[4, 2];

        public static void generateFromBlocks()
        {
            int rnd;
            // A first column of zero means next_block has never been filled, since every shape
            // starts at column 5. On that first call both pieces are drawn; on later calls the old
            // next piece becomes current and only a new next piece is drawn.
            if (Klotsid.next_block[0, 0] == 0)
            {
                // RandomNumber excludes its upper bound, so this yields a shape index from 0 to 6.
                rnd = Mootor.RandomNumber(0, blocks.GetLength(0));
                Game1.nextBlockColor = rnd;

                for (int i = 0; i < blocks.GetLength(1); i++)
                {
                    Klotsid.next_block[i, 0] = blocks[rnd, i, 0];
                    Klotsid.next_block[i, 1] = blocks[rnd, i, 1];
                }

                rnd = Mootor.RandomNumber(0, blocks.GetLength(0));
                Game1.currentBlockColor = rnd;
                for (int i = 0; i < blocks.GetLength(1); i++)
                {
                    
                    Klotsid.current_block[i, 0] = blocks[rnd, i, 0];
                    Klotsid.current_block[i, 1] = blocks[rnd, i, 1];
                }
            }
            else
            {
                Game1.currentBlockColor = Game1.nextBlockColor;
                for (int i = 0; i < Klotsid.next_block.GetLength(0); i++)
                {
                    Klotsid.current_block[i, 0] = Klotsid.next_block[i, 0];
                    Klotsid.current_block[i, 1] = Klotsid.next_block[i, 1];

                }
                rnd = Mootor.RandomNumber(0, blocks.GetLength(0));
                Game1.nextBlockColor = rnd;

                for (int i = 0; i < blocks.GetLength(1); i++)
                {
                    Klotsid.next_block[i, 0] = blocks[rnd, i, 0];
                    Klotsid.next_block[i, 1] = blocks[rnd, i, 1];
                }
            }
        }

        public static bool CanGrayMove(int i, int j, int[,] board)
        {
            // Returns true only for an occupied cell (value 1) that has a row below it, whose cell
            // below is not 1, and that is not on row 19. For example, a cell on the board's last
            // row returns false.
            if (board[i, j] == 1)
            {

                if (board.GetLength(0) - 1 > i)
                {
                    if (board[(i + 1), j] == 1)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                if (i == 19)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks each cell of the piece and returns false at the first one that would leave
        /// columns 0–9, go past row 19, or land on a board cell holding 1. The piece itself is not
        /// moved. Direction strings other than left, right and down always return true.
        /// </summary>
        public static bool CanMove(string direction, int[,] current_block, int[,] board)
        {
            for (int i = 0; i < current_block.GetLength(0); i++)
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
                    if (board[current_block[i, 1], (current_block[i, 0] + 1)] == 1)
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
