/*
 * End-to-end tests for two players: alice is driven in this process and bob through a Peer, which
 * runs its own command list and answers Sees, Saw, Lacks and Screen against its own scene. Meet,
 * Challenge and Start build on each other in that order. They produce two logged-in players, a
 * pending challenge and then a running game where alice, the challenger, plays Red and moves
 * first. Checks on alice use Until or Pause, because updates arrive from the other process with no
 * fixed delay.
 */
using UnityEngine;
using Xunit;

//* alice plays in this process, bob in a second example process on the same server folder.
public class TwoPlayerTests : GameTest
{
    /// <summary>
    /// alice searches for bob before bob logs in, so the lobby already has his list entry when he
    /// comes online; the method returns once Photon's online list holds him.
    /// </summary>
    static Peer Meet()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        LogIn("alice");
        Runner.Run("type Lobby/SearchInput bob", "click Lobby/Search");
        var bob = new Peer(LogInCommands("bob"));
        Until(() => PhotonLogin.onlineList.Count == 1);
        return bob;
    }

    static void Challenge(Peer bob)
    {
        Runner.Run("click Lobby/Players/#0/Challenge");
        bob.Sees("Inbox/InboxItem(Clone)/Name  \"alice\"");
    }

    static void Start(Peer bob)
    {
        Challenge(bob);
        bob.Type("click Lobby/Inbox/#0/Accept");
        Until(() => GameManager.instance != null);
        bob.Sees("GameCanvas/OpponentTurn");
    }

    /// <summary>
    /// The 0.8-second pause outlasts the move animation, so the move is complete on this board
    /// before the next step.
    /// </summary>
    static void Move(string piece, string direction)
    {
        Runner.Run("click Board/" + piece + "/Body", "click Board/" + piece + "/Preview " + direction);
        Pause(0.8);
    }

    [Fact]
    public void OnlineMarksFollowTheOtherPlayerLoggingInAndOut()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        LogIn("alice");
        Runner.Run("type Lobby/SearchInput bob", "click Lobby/Search");
        var entry = Find("Lobby/Players/#0").GetComponent<FilterPlayerEntry>();
        Assert.True(entry.Offline.activeSelf);

        using (var bob = new Peer(LogInCommands("bob")))
        {
            // Both bob's list entry and his country's online count must follow his login and,
            // after he confirms logout, return to offline and zero.
            Until(() => !entry.Offline.activeSelf && Text("Lobby/Overviews/#0/Online") == "1");
            bob.Type("click Lobby/Logout", "click Canvas/ConfirmPopup/Yes");
            Until(() => entry.Offline.activeSelf && Text("Lobby/Overviews/#0/Online") == "0");
        }
    }

    [Fact]
    public void AnAcceptedChallengeStartsTheGameInBoth()
    {
        using (var bob = Meet())
        {
            Challenge(bob);
            bob.Type("click Lobby/Inbox/#0/Accept", "show");
            // alice's popup first shows the pairing with her name first, then the starting
            // message; bob sees the pairing with his own name first.
            Until(() => Text("Canvas/WaitingPopup/WaitingContent") == "alice vs bob");
            Until(() => Text("Canvas/WaitingPopup/WaitingContent") == "Starting Game ...");
            bob.Saw("WaitingContent  \"bob vs alice\"");
            Until(() => GameManager.instance != null);
            Runner.Run("wait 0.1");

            Assert.True(Find("BlockUI").activeSelf);
            Assert.Null(Find("Canvas/Lobby"));
            // The challenger plays Red and starts with the turn.
            Assert.Equal(PieceType.Red, GameManager.instance.PlayerID);
            Assert.True(GameManager.instance.YourTurn.activeSelf);
            Assert.Equal("alice bob", GameManager.instance.Players[0].PlayerName.text + " " + GameManager.instance.Players[1].PlayerName.text);
            Assert.Equal("KR", GameManager.instance.Players[1].CountryFlag.sprite.name);
            bob.Sees("GameCanvas/OpponentTurn");
            var screen = bob.Screen();
            Assert.Contains("BlueToRedPath", screen);
            Assert.Contains("PlayerInspectors/RedPlayer/Flag  sprite DE\nPlayerInspectors/RedPlayer/Name  \"alice\"", screen);
            Assert.Contains("PlayerInspectors/BluePlayer/Flag  sprite KR\nPlayerInspectors/BluePlayer/Name  \"bob\"", screen);
            Assert.DoesNotContain("Canvas/Lobby", screen);
        }
    }

    [Fact]
    public void ADeclinedChallengeStartsNothing()
    {
        using (var bob = Meet())
        {
            Challenge(bob);
            bob.Type("click Lobby/Inbox/#0/Decline");
            bob.Lacks("Inbox/InboxItem(Clone)");

            Pause(0.5);
            Assert.Null(Find("Canvas/WaitingPopup"));
            Assert.NotNull(Find("Canvas/Lobby"));
        }
    }

    [Fact]
    public void MovesTurnsAndCapturesHappenOnBothBoards()
    {
        using (var bob = Meet())
        {
            Start(bob);
            var board = GameManager.instance.PieceMg;
            // Five red moves end alice's turn. Red Piece 6 goes up three times from (6, 0), which
            // is why bob sees it at (6, 0, 3).
            foreach (var (piece, direction) in new[] { ("Red Piece 2", "Up"), ("Red Piece 4", "Up"), ("Red Piece 6", "Up"), ("Red Piece 6", "Up"), ("Red Piece 6", "Up") })
                Move(piece, direction);
            bob.Sees("Board/Red Piece 6/Body  at (6, 0, 3)");
            bob.Sees("GameCanvas/YourTurn");
            Assert.True(GameManager.instance.OpponentTurn.activeSelf);

            for (int i = 0; i < 5; ++i)
                bob.Type("click Board/Blue Piece 3/Body", "click Board/Blue Piece 3/Preview Down", "wait 0.8");
            Until(() => board.GamePieces[10].Position.Equals(new Vector2(3, 1)) && GameManager.instance.YourTurn.activeSelf);

            // Three red pieces now stand around it.
            Move("Red Piece 6", "Up");
            Runner.Run("wait 1.2");
            Assert.Equal(PieceState.Dead, board.GamePieces[10].State);
            // With seven red against six blue pieces, the balance is 7 / 13, about 0.538, which
            // both clients show.
            Assert.InRange(GameManager.instance.GameBalanceSlider.fillAmount, 0.53f, 0.55f);
            bob.Sees("GameCanvas/Balance  fill 0.54");
            bob.Lacks("Blue Piece 3/Body");
        }
    }

    [Fact]
    public void TheGameEndCountsSavesAndTellsTheOtherPlayer()
    {
        Register("alice", "DE");
        Register("bob", "KR");
        var bobChat = new Listener();
        // bob is only a chat client here; Service is called to pump its messages, so alice's
        // result message can reach bobChat.
        var bob = Online("bob", bobChat);
        LogIn("alice");
        Runner.Run("type Lobby/SearchInput bob", "click Lobby/Search");
        var game = LoadGame();
        var pieces = game.PieceMg.GamePieces;
        Play(() =>
        {
            game.PlayerID = PieceType.Red;
            // Indices 10 to 13 are Blue Pieces 3 to 6 and index 7 is Blue Piece 0, so the capture
            // drops blue below three and alice wins.
            foreach (var i in new[] { 10, 11, 12, 13 })
                pieces[i].DeactivatePiece();
            pieces[2].MoveDown();
        }, (pieces[7], 3, 3), (pieces[0], 2, 3), (pieces[1], 4, 3), (pieces[2], 3, 5));

        Assert.Equal("1 0", game.WinPopup.WinCount.text + " " + game.WinPopup.LoseCount.text);
        Assert.Equal("1", Text("Lobby/MyWin"));
        bob.Service();
        Runner.Run("wait 0.1");
        bob.Service();
        // The result message carries the player id followed by the win and loss counts.
        Assert.Contains("update:" + Id("alice") + ":1:0", bobChat.Messages);

        // An update message from bob changes his loss count in alice's player list.
        bob.SendPrivateMessage(Id("alice"), "update:" + Id("bob") + ":0:1");
        Runner.Run("wait 0.2");
        Assert.Equal("1", Text("Lobby/Players/#0/Lose"));

        // The win is kept on the server, so it shows again after a restart and a new login.
        Restart();
        LogIn("alice");
        Assert.Equal("1", Text("Lobby/MyWin"));
    }

    [Fact]
    public void ARematchRestartsBothGamesOrSendsBothToTheLobby()
    {
        using (var bob = Meet())
        {
            Start(bob);
            Move("Red Piece 0", "Up");
            // The move is made before the rematch so that the reset back to (0, 0) can be seen on
            // both boards.
            bob.Sees("Board/Red Piece 0/Body  at (0, 0, 1)");
            GameManager.instance.GameFinish(1);
            Runner.Run("click WinPopup/Repeat");
            Assert.NotNull(Find("GameCanvas/GameWaitingPopup"));
            bob.Sees("GameCanvas/ConfirmRepeatPopup/Yes");
            bob.Type("click GameCanvas/ConfirmRepeatPopup/Yes");
            // The rematch has started when the game is playing again and the waiting popup has
            // closed.
            Until(() => GameManager.instance.State == GameState.Playing && Find("GameCanvas/GameWaitingPopup") == null);
            Runner.Run("wait 1");
            Assert.Null(Find("GameCanvas/WinPopup"));
            Assert.Equal(Vector2.zero, GameManager.instance.PieceMg.GamePieces[0].Position);
            bob.Sees("Board/Red Piece 0/Body  at (0, 0, 0)");

            // Declining the second rematch sends both players to the lobby.
            GameManager.instance.GameFinish(1);
            Runner.Run("click WinPopup/Repeat");
            bob.Sees("GameCanvas/ConfirmRepeatPopup/No");
            bob.Type("click GameCanvas/ConfirmRepeatPopup/No");
            Until(() => Find("Canvas/Lobby") != null);
            bob.Sees("Canvas/Lobby/MyName");
        }
    }

    [Fact]
    public void LeavingOrQuittingMidGameCountsALossForTheLeaverAndAWinForTheOther()
    {
        using (var bob = Meet())
        {
            Start(bob);
            // Leaving through Back counts a loss for alice and a win for bob.
            Runner.Run("click GameCanvas/Back", "click GameCanvas/ConfirmBackPopup/Yes");
            Until(() => Find("Canvas/Lobby") != null);
            bob.Sees("Canvas/Lobby/MyWin  \"1\"");
            Assert.Equal("1 1", Data("alice", "Lose") + " " + Data("bob", "Win"));

            Start(bob);
            // bob quitting with Escape gives the win to alice, and her lobby shows it.
            bob.Type("key Escape", "click GameCanvas/ConfirmQuitPopup/Yes");
            Until(() => Find("Canvas/Lobby") != null);
            Assert.Equal("1 1", Data("alice", "Win") + " " + Data("bob", "Lose"));
            Assert.Equal("1", Text("Lobby/MyWin"));
        }
    }
}
