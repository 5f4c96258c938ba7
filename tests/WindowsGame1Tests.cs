/*
 * Drives WindowsGame1's Game1 through a GameDriver that presses keys, runs frames and waits on
 * conditions, then checks Game1, Menu and Klotsid static fields and private fields read or written
 * with Get and Set. Game state lives in statics that outlast a test, so each game test starts
 * through Start, and the shared Game collection keeps xUnit from running these tests in parallel.
 * Most tests start in the main menu and reach other states only with Enter, arrow and Escape keys.
 * Two tests call Klotsid.CanMove and Highscore directly.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Xna.Framework.Input;
using WindowsGame1;
using WindowsGame1.Klassid;
using Xunit;
using static GameDriver;

/// <summary>
/// Menus, play, pause, game over, options and hosting through WindowsGame1's own Game1, started
/// as Program starts it, with keys.
/// </summary>
[Collection("Game")]
public class WindowsGame1Tests
{
    /// <summary>
    /// Resets the menu selection statics before starting, because a selection left over from an
    /// earlier test would change which item each key press lands on.
    /// </summary>
    static Game1 Start(GameDriver driver)
    {
        Menu.menuArraySelected = 0;
        Menu.tempSelect = 0;
        Menu.menuRun = false;
        return driver.Start<Game1>();
    }

    /// <summary>
    /// Enter picks the highlighted item, and Until holds the test until gameState becomes next, so
    /// later presses reach the new state.
    /// </summary>
    static void Pick(GameDriver driver, Game1.State next)
    {
        driver.Press(0, Keys.Enter);
        driver.Until(() => Game1.gameState == next);
    }

    [Fact]
    public void MainMenuMovesWrapsAndPicks()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            Assert.Equal(Game1.State.MainMenu, Game1.gameState);
            // Up from the first item wraps to index 4, and the next Down wraps back to 0.
            driver.Press(0, Keys.Up);
            Assert.Equal(4, Menu.menuArraySelected);
            driver.Press(0, Keys.Down);
            Assert.Equal(0, Menu.menuArraySelected);
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            Assert.Equal(4, Menu.menuArraySelected);
            driver.Press(0, Keys.Up);
            // Escape in the main menu selects index 4 and stays in the menu; the test expects 4
            // after the Up just before it.
            driver.Press(0, Keys.Escape);
            Assert.Equal(4, Menu.menuArraySelected);
            driver.Press(0, Keys.Up);
            driver.Press(0, Keys.Up);
            Pick(driver, Game1.State.Multiplayer);
        }
    }

    [Fact]
    public void PlayMovesTurnsDropsAndLocks()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            driver.Press(0, Keys.Enter);
            Assert.Equal(Game1.State.Playing, Game1.gameState);
            // Index [0, 0] is the first cell's column, so Left lowers it by exactly one.
            int column = Klotsid.current_block[0, 0];
            driver.Press(0, Keys.Left);
            Assert.Equal(column - 1, Klotsid.current_block[0, 0]);
            int[,] before = (int[,])Klotsid.current_block.Clone();
            // Up rotates the piece; the first cell keeps its position, so it acts as the pivot.
            driver.Press(0, Keys.Up);
            Assert.True(Klotsid.current_block[0, 0] == before[0, 0] && Klotsid.current_block[0, 1] == before[0, 1]);
            driver.Press(2, Keys.Space);
            int[,] board = (int[,])Get(game, "board");
            // Flat index i maps to row i / 10 and column i % 10, e.g. 137 is row 13, column 7;
            // four 1s means only the dropped piece has locked.
            Assert.Equal(4, Enumerable.Range(0, 200).Count(i => board[i / 10, i % 10] == 1));
            Assert.Equal(Game1.State.Playing, Game1.gameState);
            // Odd positions of the flattened 4×2 array are row coordinates, so every cell of the
            // newly spawned piece lies in rows 0 to 3.
            Assert.True(Klotsid.current_block.Cast<int>().Where((v, i) => i % 2 == 1).Max() < 4);
        }
    }

    [Fact]
    public void PauseResumesAndGoesToMainMenu()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            driver.Press(0, Keys.Enter);
            driver.Press(0, Keys.Escape);
            Assert.Equal(Game1.State.Pause, Game1.gameState);
            // The time field must not advance during 20 paused frames.
            double time = (double)Get(driver.Game, "time");
            driver.Frames(20);
            Assert.Equal(time, (double)Get(driver.Game, "time"));
            Pick(driver, Game1.State.Playing);
            driver.Press(0, Keys.Escape);
            // Two Downs move from Resume to the pause item that returns to the main menu.
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            Pick(driver, Game1.State.MainMenu);
        }
    }

    [Fact]
    public void GameOverStoresTypedNameAndShowsTopTenHighestFirst()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            // Eleven saved scores from 0 to 100 fill the table before the new score arrives.
            for (int i = 0; i < 11; i++)
            {
                Highscore.SaveHiScore("P" + i, i * 10);
            }
            driver.Press(0, Keys.Enter);
            BlockSpawn(game);
            driver.Until(() => Game1.gameState == Game1.State.Gameover, 2000);
            // Letters are appended, D1 adds nothing and Back removes the last letter, so A, 1, B,
            // C, Back leaves "AB".
            driver.Press(0, Keys.A);
            driver.Press(0, Keys.D1);
            driver.Press(0, Keys.B);
            driver.Press(0, Keys.C);
            driver.Press(0, Keys.Back);
            Assert.Equal("AB", Get(game, "name"));
            // A score of 55 must land between 60 and 50, at index 5 of the descending list.
            Set(game, "score", 55);
            driver.Press(0, Keys.Enter);
            Assert.Equal(Game1.State.Playing, Game1.gameState);
            Assert.Equal(new[] { 100, 90, 80, 70, 60, 55, 50, 40, 30, 20, 10, 0 }, (int[])Get(game, "hiscore_scores"));
            Assert.Equal("AB", ((string[])Get(game, "hiscore_names"))[5]);
        }
    }

    [Fact]
    public void OptionsEditStoreAndDrop()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            // Defaults for music, sfx, cheatLine, scoreLimit, startLvl and port, in that order.
            Assert.Equal(new[] { 1, 1, 0, 2000, 0, 1234 }, new[] { "music", "sfx", "cheatLine", "scoreLimit", "startLvl", "port" }.Select(Kasutajaliides.GetOption));
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            Pick(driver, Game1.State.Options);
            // Enter edits the first options item, Up raises it and Enter stores it, so startLvl
            // becomes 1.
            driver.Press(0, Keys.Enter);
            driver.Press(0, Keys.Up);
            driver.Press(0, Keys.Enter);
            Assert.Equal(1, Kasutajaliides.GetOption("startLvl"));
            // While editing the score limit, Down lowers Game1.scoreLimit at once from 2000 to
            // 1900. Escape then restores 2000 and resets tempSelect.
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Enter);
            driver.Press(0, Keys.Down);
            Assert.Equal(1900, Game1.scoreLimit);
            driver.Press(0, Keys.Escape);
            Assert.Equal(2000, Game1.scoreLimit);
            Assert.Equal(0, Menu.tempSelect);
            driver.Press(0, Keys.Escape);
            driver.Until(() => Game1.gameState == Game1.State.MainMenu);
        }
    }

    [Fact]
    public void CreateBackCreateListensOnOptionsPortAndStartsTheRound()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            // Item 1 is Multiplayer. Creating, going back and creating again checks that listening
            // on the same port works a second time.
            driver.Press(0, Keys.Down);
            Pick(driver, Game1.State.Multiplayer);
            Pick(driver, Game1.State.MultiplayerWaitPlayer);
            Pick(driver, Game1.State.Multiplayer);
            Pick(driver, Game1.State.MultiplayerWaitPlayer);
            Assert.Equal(810, game.GraphicsDevice.Viewport.Width);
            // Port 1234 is the default port option. The host sends "True" first, and the client's
            // "True" reply starts the round.
            using (var client = new TcpClient("127.0.0.1", 1234))
            {
                var buffer = new byte[1024];
                Assert.Equal("True", Encoding.ASCII.GetString(buffer, 0, client.Client.Receive(buffer)));
                client.Client.Send(Encoding.ASCII.GetBytes("True"));
                driver.Until(() => Game1.gameState == Game1.State.MultiplayerPlaying);
            }
            // Once the client is gone, the window narrows back from 810 to 470 and the game
            // returns to the main menu.
            driver.Until(() => game.GraphicsDevice.Viewport.Width == 470);
            Assert.Equal(Game1.State.MainMenu, Game1.gameState);
        }
    }

    [Fact]
    public void CanMoveStopsAtWallsFloorAndFilledCells()
    {
        // Pieces hold (column, row) pairs while the board is indexed [row, column]. Column 0
        // blocks left, column 9 blocks right and row 19 blocks down.
        var board = new int[20, 10];
        var piece = new int[4, 2] { { 0, 18 }, { 0, 19 }, { 1, 19 }, { 9, 10 } };
        Assert.False(Klotsid.CanMove("left", piece, board));
        Assert.False(Klotsid.CanMove("right", piece, board));
        Assert.False(Klotsid.CanMove("down", piece, board));
        piece = new int[4, 2] { { 4, 5 }, { 5, 5 }, { 6, 5 }, { 5, 6 } };
        Assert.True(Klotsid.CanMove("left", piece, board));
        Assert.True(Klotsid.CanMove("down", piece, board));
        // Cell (4,5) moving left reaches board[5,3], and cell (5,6) moving down reaches
        // board[7,5], so both moves are refused.
        board[5, 3] = 1;
        board[7, 5] = 1;
        Assert.False(Klotsid.CanMove("left", piece, board));
        Assert.True(Klotsid.CanMove("right", piece, board));
        Assert.False(Klotsid.CanMove("down", piece, board));
    }

    [Fact]
    public void PlayRefusesTurnAtWallClearsFullRowAndLevelsUpAtLimit()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            driver.Press(0, Keys.Enter);
            // A vertical bar in column 0 whose rotation would leave the board, so Up must leave
            // every cell unchanged.
            Klotsid.current_block = new int[4, 2] { { 0, 1 }, { 0, 0 }, { 0, 2 }, { 0, 3 } };
            driver.Press(0, Keys.Up);
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 2, 0, 3 }, Klotsid.current_block.Cast<int>());

            var board = (int[,])Get(game, "board");
            // Once the full bottom row is cleared, the cells above shift down by one: board[18,2]
            // moves to [19,2] and board[16,7] moves to [17,7].
            for (int j = 0; j < 10; j++)
            {
                board[19, j] = 1;
            }
            board[18, 2] = 1;
            board[16, 7] = 1;
            driver.Frames(2);
            Assert.Equal(1, (int)Get(game, "lines"));
            Assert.True((int)Get(game, "score") >= 100);
            Assert.Equal(2, Enumerable.Range(0, 200).Count(i => board[i / 10, i % 10] == 1));
            Assert.Equal(new[] { 1, 1 }, new[] { board[19, 2], board[17, 7] });

            // A score equal to the default limit of 2000 raises the level to 1 and sets dropSpeed
            // to 950.
            Set(game, "score", 2000);
            driver.Frames(1);
            Assert.Equal(1, Game1.level);
            Assert.Equal(950, (int)Get(game, "dropSpeed"));
        }
    }

    [Fact]
    public void HighscoreAbsentFileReadsEmptyAndEmptyNameIsNotStored()
    {
        using (var driver = new GameDriver())
        {
            // With no hiscore.xml, both reads return empty, and saving an empty name writes
            // nothing, so the file stays absent.
            Assert.Empty(Highscore.ReadHiScoreNames());
            Assert.Empty(Highscore.ReadHiScoreScores());
            Highscore.SaveHiScore("", 500);
            Assert.False(System.IO.File.Exists("hiscore.xml"));
        }
    }
}
