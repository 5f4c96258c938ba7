/*
 * Drives TnaguTetris's Game1 frame by frame with simulated keys through its menus, play, pause,
 * game over, options, help, credits and both multiplayer roles, then calls Menu, Mootor and
 * Highscore directly to check their wrap and decode rules. The extern alias picks the TnaguTetris
 * assembly's types, while WindowsGame1 types are named with their namespace. Private fields are
 * read and written by reflection through GameDriver, and a raw socket plays the other side,
 * sending 200-character board strings. Each test has its own new temporary folder, so options.xml
 * and hiscore.xml start absent.
 */
extern alias Tnagu;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Xna.Framework.Input;
using Tnagu::TnaguTetris;
using Xunit;
using static GameDriver;

/// <summary>
/// Menus, play, pause, game over, options, help, credits and multiplayer through TnaguTetris's
/// own Game1, started as Program starts it, with keys; then the Menu and Highscore rules they rest
/// on.
/// </summary>
[Collection("Game")]
public class TnaguTetrisTests
{
    /// <summary>
    /// Static because the helpers and tests share it; Start replaces it for each test, and the Game
    /// collection keeps tests from running at once.
    /// </summary>
    static Menu menu;

    static Game1 Start(GameDriver driver)
    {
        var game = driver.Start<Game1>();
        menu = (Menu)Get(game, "menu");
        return game;
    }

    /// <summary>
    /// Menu changes slide and fade over several frames, so the state is polled instead of checked
    /// right after Enter.
    /// </summary>
    static void Pick(GameDriver driver, Menu.State next)
    {
        driver.Press(0, Keys.Enter);
        driver.Until(() => Menu.menuState == next);
    }

    /// <summary>
    /// Text must hold only digits, '.' and ':'. A digit maps onto the D keys, so '7' becomes
    /// Keys.D0 + 7, which is D7, and Mootor.FormatChar strips the D back to "7"; ':' needs shift
    /// held with OemPeriod.
    /// </summary>
    internal static void Type(GameDriver driver, string text)
    {
        foreach (char c in text)
        {
            if (c == ':')
            {
                driver.Press(0, Keys.LeftShift, Keys.OemPeriod);
            }
            else
            {
                driver.Press(0, c == '.' ? Keys.OemPeriod : Keys.D0 + (c - '0'));
            }
        }
    }

    /// <summary>Sends one message and reads the answer, in the host's order.</summary>
    static string Exchange(Socket socket, string send)
    {
        // A single Receive may return only part of what the game sent, so callers check the length
        // of what comes back.
        socket.Send(Encoding.ASCII.GetBytes(send));
        var buffer = new byte[1024];
        return Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
    }

    [Fact]
    public void MainMenuSlidesAndFadesToTheNextScreen()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            Assert.Equal(Menu.State.Mainmenu, Menu.menuState);
            Assert.Contains("Help", menu.menuArray);
            Assert.Contains("Credits", menu.menuArray);
            driver.Press(0, Keys.Up);
            // Up from the first item wraps to the last, item 6.
            Assert.Equal(6, menu.menuArraySelected);
            driver.Press(0, Keys.Down);
            // The Down wraps off item 6, so Escape is what moves the selection back to 6.
            driver.Press(0, Keys.Escape);
            Assert.Equal(6, menu.menuArraySelected);
            driver.Press(0, Keys.Up);
            driver.Press(0, Keys.Up);
            driver.Press(0, Keys.Enter);
            // Right after Enter the menu is mid-change: still running, slid off its place and
            // partly faded.
            Assert.True(menu.run && menu.menuOffset > 1 && menu.alpha < 1);
            driver.Until(() => Menu.menuState == Menu.State.Help);
            Assert.Equal(1, menu.alpha);
        }
    }

    [Fact]
    public void PlayMovesDropsLocksAndCentresTheNextPiece()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            driver.Press(0, Keys.Enter);
            Assert.Equal(Menu.State.Playing, Menu.menuState);
            var klotsid = (Klotsid)Get(game, "klotsid");
            // Entry [0, 0] is the column of the piece's first cell, which one Right press moves by
            // one.
            int column = klotsid.current_block[0, 0];
            driver.Press(0, Keys.Right);
            Assert.Equal(column + 1, klotsid.current_block[0, 0]);
            // Space drops the piece, and the two extra frames let it lock.
            driver.Press(2, Keys.Space);
            var board = (int[,])Get(game, "board");
            // Four cells of value 1 are left on the board by the one locked piece.
            Assert.Equal(4, board.Cast<int>().Sum());
            // Odd positions in the flattened array are row values, so every cell of the new piece
            // lies in rows 0 to 3.
            Assert.True(klotsid.current_block.Cast<int>().Where((v, i) => i % 2 == 1).Max() < 4);
            int width = Enumerable.Range(0, 4).Max(i => klotsid.next_block[i, 0]) - Enumerable.Range(0, 4).Min(i => klotsid.next_block[i, 0]) + 1;
            // The preview is shifted 12 for an even width and not at all for an odd one: a piece
            // two columns wide gives 12, three columns wide gives 0.
            Assert.Equal(width % 2 == 0 ? 12 : 0, klotsid.x);
        }
    }

    [Fact]
    public void PauseStopsTheClockAndResumes()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            driver.Press(0, Keys.Enter);
            driver.Press(0, Keys.Escape);
            Assert.Equal(Menu.State.Pause, Menu.menuState);
            // time must hold the same value after 20 paused frames.
            double time = (double)Get(game, "time");
            driver.Frames(20);
            Assert.Equal(time, (double)Get(game, "time"));
            Pick(driver, Menu.State.Playing);
            driver.Press(0, Keys.Escape);
            // Two Downs pick the third pause item, which goes back to the main menu.
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            Pick(driver, Menu.State.Mainmenu);
        }
    }

    [Fact]
    public void GameOverStoresEncodedScoreAndShowsItDecoded()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            // Writing an earlier entry first checks that the new one is added to it, not written
            // over it.
            new Highscore().SaveHiScore("OLD", 40);
            driver.Press(0, Keys.Enter);
            // With the board filled under the spawn rows the round ends, which may take many
            // frames, hence the 2000 limit.
            BlockSpawn(game);
            driver.Until(() => Menu.menuState == Menu.State.Gameover, 2000);
            driver.Press(0, Keys.Z);
            driver.Press(0, Keys.Q);
            // Back erases the Q, so the name entered is ZX.
            driver.Press(0, Keys.Back);
            driver.Press(0, Keys.X);
            // The score is set just before Enter, so that is the value stored.
            Set(game, "score", 75);
            driver.Press(0, Keys.Enter);
            // Enter both saves the entry and starts the next round.
            Assert.Equal(Menu.State.Playing, Menu.menuState);
            string file = File.ReadAllText("hiscore.xml");
            // Names and scores are stored as Base64 in the file, so neither the typed name nor the
            // score appears plainly.
            Assert.DoesNotContain("ZX", file);
            Assert.DoesNotContain("75", file);
            // The new ZX entry with 75 is listed ahead of OLD with 40.
            Assert.Equal(new[] { "ZX", "OLD" }, (string[])Get(game, "hiscore_names"));
            Assert.Equal(new[] { 75, 40 }, (int[])Get(game, "hiscore_scores"));
        }
    }

    [Fact]
    public void OptionsChangeThroughMootorAndStore()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            var mootor = (Mootor)Get(menu, "mootor");
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Down);
            Pick(driver, Menu.State.Options);
            // Enter starts editing, Down wraps the start level to 20 and Enter stores it, read
            // back here from options.xml through WindowsGame1's Kasutajaliides.
            driver.Press(0, Keys.Enter);
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Enter);
            Assert.Equal(20, WindowsGame1.Kasutajaliides.GetOption("startLvl"));
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Enter);
            // Up raises the score limit by 100, from 2000 to 2100.
            driver.Press(0, Keys.Up);
            Assert.Equal(2100, mootor.GetScoreLimit());
            // Escape gives up the edit and puts back the stored 2000.
            driver.Press(0, Keys.Escape);
            Assert.Equal(2000, mootor.GetScoreLimit());
            driver.Press(0, Keys.Escape);
            driver.Until(() => Menu.menuState == Menu.State.Mainmenu);
            // A new game reads the options again, so level 20 is in effect and sets the drop speed
            // to 25.
            driver.Press(0, Keys.Enter);
            Assert.Equal(20, mootor.GetLevel());
            Assert.Equal(25, (int)Get(driver.Game, "dropSpeed"));
        }
    }

    [Fact]
    public void HelpAndCreditsGoBack()
    {
        using (var driver = new GameDriver())
        {
            Start(driver);
            foreach (int item in new[] { 3, 4 })
            {
                menu.menuArraySelected = item;
                Pick(driver, item == 3 ? Menu.State.Help : Menu.State.Credits);
                // One frame lets the screen settle, after which its selected item is Back.
                driver.Frames(1);
                Assert.Equal("Back", menu.menuArray[menu.menuArraySelected]);
                Pick(driver, Menu.State.Mainmenu);
            }
        }
    }

    [Fact]
    public void JoinTypedAddressAndExchangeBoards()
    {
        using (var driver = new GameDriver())
        using (var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            // Port 0 has the system choose a free loopback port, which the test then types as the
            // address.
            listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            listener.Listen(1);
            var game = Start(driver);
            menu.menuArraySelected = 1;
            Pick(driver, Menu.State.Multiplayer);
            driver.Press(0, Keys.Down);
            Pick(driver, Menu.State.MultiplayerJoin);
            // Join without a port does nothing, and a malformed address leaves the Join screen.
            Type(driver, "1..2");
            driver.Press(0, Keys.Enter);
            Type(driver, ":1");
            driver.Press(20, Keys.Enter);
            Assert.Equal(Menu.State.MultiplayerJoin, Menu.menuState);
            // Six Backs erase the six characters of "1..2:1".
            for (int i = 0; i < 6; i++)
            {
                driver.Press(0, Keys.Back);
            }
            driver.Press(0, Keys.Down);
            Type(driver, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndPoint).Port);
            // The typed characters are kept as one string, exactly as entered.
            Assert.Equal("127.0.0.1:" + ((IPEndPoint)listener.LocalEndPoint).Port, Get(game, "ipPort"));
            driver.Press(0, Keys.Enter);
            // The window widens to 810 as soon as the join starts, before the handshake.
            Assert.Equal(810, game.GraphicsDevice.Viewport.Width);
            using (var host = listener.Accept())
            {
                // The handshake here is one "True" each way: the test sends first and the game
                // answers.
                Assert.Equal("True", Exchange(host, "True"));
                driver.Until(() => Menu.menuState == Menu.State.MultiplayerPlaying);
                ((int[,])Get(game, "board"))[19, 0] = 1;
                string seen = "";
                // The loop goes on until a full 200-character reply has '1' at index 190, which is
                // row 19 × 10 + column 0, the cell set above.
                for (int i = 0; i < 200 && (seen.Length < 200 || seen[190] != '1'); i++)
                {
                    driver.Frames(1);
                    seen = Exchange(host, new string('0', 199) + "1");
                }
                Assert.Equal('1', seen[190]);
                // Index 199 of the strings sent is row 19, column 9.
                driver.Until(() => ((int[,])Get(game, "vastaseBoard"))[19, 9] == 1);
            }
            // The other side leaving ends this side's round too.
            driver.Until(() => Menu.menuState == Menu.State.MultiplayerGameOver);
        }
    }

    [Fact]
    public void ToppingOutEndsBothSidesOnMultiplayerGameOver()
    {
        using (var driver = new GameDriver())
        {
            var game = Start(driver);
            menu.menuArraySelected = 1;
            Pick(driver, Menu.State.Multiplayer);
            Pick(driver, Menu.State.MultiplayerWaitPlayer);
            // Hosting listens on port 1234 here, and the game sends its "True" first, the other
            // way round from joining.
            using (var client = new TcpClient("127.0.0.1", 1234))
            {
                var buffer = new byte[1024];
                Assert.Equal("True", Encoding.ASCII.GetString(buffer, 0, client.Client.Receive(buffer)));
                client.Client.Send(Encoding.ASCII.GetBytes("True"));
                driver.Until(() => Menu.menuState == Menu.State.MultiplayerPlaying);
                // Filling the board under the spawn rows makes the host top out.
                BlockSpawn(game);
                for (int i = 0; i < 2000 && Menu.menuState == Menu.State.MultiplayerPlaying; i++)
                {
                    driver.Frames(1);
                    if (client.Available > 0)
                    {
                        client.Client.Receive(buffer);
                        // Each message from the game gets an empty 200-cell board back so the
                        // exchange keeps going.
                        client.Client.Send(Encoding.ASCII.GetBytes(new string('0', 200)));
                    }
                }
                Assert.Equal(Menu.State.MultiplayerGameOver, Menu.menuState);
                client.Client.ReceiveTimeout = 5000;
                // After game over the exchange is answered until the game closes the connection
                // and Receive returns 0; the five-second timeout makes Receive throw instead of
                // waiting forever.
                while (client.Client.Receive(buffer) > 0)
                {
                    client.Client.Send(Encoding.ASCII.GetBytes(new string('0', 200)));
                }
            }
            Pick(driver, Menu.State.Mainmenu);
            driver.Until(() => game.GraphicsDevice.Viewport.Width == 470);
        }
    }

    [Fact]
    public void MenuMoveWrapsAndSkipsBlankRowsAndChangeOptionWraps()
    {
        using (var driver = new GameDriver())
        {
            // The driver here gives only a temporary folder, since Mootor reads or writes
            // options.xml there.
            var mootor = new Mootor();
            var menu = new Menu(mootor);
            menu.menuArray = new[] { "a", "", "b", "" };
            // Down from 0 skips the blank item 1 and stops on 2; down again skips 3 and wraps to
            // 0; up from 0 wraps past 3 to 2.
            menu.MenuMove("down");
            Assert.Equal(2, menu.menuArraySelected);
            menu.MenuMove("down");
            Assert.Equal(0, menu.menuArraySelected);
            menu.MenuMove("up");
            Assert.Equal(2, menu.menuArraySelected);

            menu.tempSelect = 1;
            mootor.SetLevel(20);
            // The start level wraps over 0 to 20 both ways; the score limit wraps the same way
            // over 0 to 50000.
            menu.ChangeOption("up");
            Assert.Equal(0, mootor.GetLevel());
            menu.ChangeOption("down");
            Assert.Equal(20, mootor.GetLevel());
            menu.tempSelect = 2;
            mootor.SetScoreLimit(50000);
            menu.ChangeOption("up");
            Assert.Equal(0, mootor.GetScoreLimit());
            menu.ChangeOption("down");
            Assert.Equal(50000, mootor.GetScoreLimit());
            menu.tempSelect = 4;
            menu.ChangeOption("up");
            Assert.Equal(0, mootor.GetMusic());
        }
    }

    [Fact]
    public void HighscoreReadsBackThroughKrypteerimineAndStopsAtAnEntryThatDoesNotDecode()
    {
        using (var driver = new GameDriver())
        {
            var highscore = new Highscore();
            highscore.SaveHiScore("MARI", 1234);
            Assert.DoesNotContain("MARI", File.ReadAllText("hiscore.xml"));
            Assert.Equal(new[] { "MARI" }, highscore.ReadHiScoreNames());
            Assert.Equal(new[] { 1234 }, highscore.ReadHiScoreScores());

            // "MARI!" cannot be Base64 decoded because '!' is not a Base64 character, so reading
            // stops there; both arrays still have two slots, the second left null and 0.
            File.WriteAllText("hiscore.xml", File.ReadAllText("hiscore.xml").Replace("</data>", "<player><name>MARI!</name><score>1234</score></player></data>"));
            Assert.Equal(new[] { "MARI", null }, highscore.ReadHiScoreNames());
            Assert.Equal(new[] { 1234, 0 }, highscore.ReadHiScoreScores());
        }
    }
}
