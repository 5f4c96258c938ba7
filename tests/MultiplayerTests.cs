/*
 * Drives WindowsGame1's Game1 as the host with keys through its multiplayer menus, then builds a
 * second Game1 in the same process that joins it on loopback by calling its private JoinToServer.
 * Boards are read and written by reflection, and waits are on the static gameState, which both
 * games share.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using WindowsGame1;
using WindowsGame1.Klassid;
using Xunit;
using static GameDriver;

/// <summary>
/// A hosting WindowsGame1, run with keys, and a second Game1 joining it over loopback through
/// its own JoinTo; each side's exchange code shows the other's board.
/// </summary>
[Collection("Game")]
public class MultiplayerTests
{
    [Fact]
    public void HostAndJoinerExchangeBoards()
    {
        using (var driver = new GameDriver())
        {
            // These Menu fields are static, so they are set before the game exists, replacing
            // whatever an earlier test left; item 1 is the one whose Enter opens the multiplayer
            // screen.
            Menu.menuArraySelected = 1;
            Menu.tempSelect = 0;
            var host = driver.Start<Game1>();
            driver.Press(0, Keys.Enter);
            driver.Until(() => Game1.gameState == Game1.State.Multiplayer);
            // Join without a port does nothing; a malformed address ends the join on the main menu.
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Enter);
            driver.Until(() => Game1.gameState == Game1.State.MultiplayerJoin);
            TnaguTetrisTests.Type(driver, "1..2");
            // The 20 extra frames give the portless address time to act before the state is
            // checked.
            driver.Press(20, Keys.Enter);
            Assert.Equal(Game1.State.MultiplayerJoin, Game1.gameState);
            TnaguTetrisTests.Type(driver, ":1");
            driver.Press(0, Keys.Enter);
            // Waiting on the width as well as the state makes sure the window is back to 470
            // before the next key.
            driver.Until(() => Game1.gameState == Game1.State.MainMenu && host.GraphicsDevice.Viewport.Width == 470);
            driver.Press(0, Keys.Down);
            driver.Press(0, Keys.Enter);
            driver.Until(() => Game1.gameState == Game1.State.Multiplayer);
            driver.Press(0, Keys.Enter);
            driver.Until(() => Game1.gameState == Game1.State.MultiplayerWaitPlayer);

            var joiner = new Game1();
            Set(joiner, "serverIp", "127.0.0.1");
            Set(joiner, "serverPort", 1234);
            // The driver never runs the joiner's frames; only its join and exchange code acts for
            // it.
            typeof(Game1).GetMethod("JoinToServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(joiner, null);
            driver.Until(() => Game1.gameState == Game1.State.MultiplayerPlaying);
            Assert.Equal(810, host.GraphicsDevice.Viewport.Width);

            // The 200 cells are 20 rows of 10 in row order, so the last five, indexes 195 to 199,
            // are row 19, columns 5 to 9.
            Set(joiner, "boardString", new string('0', 195) + "11111");
            driver.Until(() => Enumerable.Range(5, 5).All(j => ((int[,])Get(host, "vastaseBoard"))[19, j] == 1));
            ((int[,])Get(host, "board"))[19, 0] = 1;
            driver.Until(() => ((int[,])Get(joiner, "vastaseBoard"))[19, 0] == 1);
            driver.Frames(50);
            Assert.True((int)Get(host, "score") < 1000);

            Game1.gameState = Game1.State.MainMenu;
            driver.Until(() => host.GraphicsDevice.Viewport.Width == 470);
        }
    }
}
