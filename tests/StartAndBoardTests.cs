/*
 * Tests the start of the login scene and the rules of the game board. StartTests checks that the
 * scene's managers exist, the licence display and the background music. BoardTests loads a game
 * once per test, makes this client Red with Red to move, and then drives pieces by clicks or
 * direct calls. Play places the given pieces at board coordinates and then runs the action; the
 * capture, turn and game-end results are read from PieceManager and GameManager afterwards.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void LoginSceneComesUpWithItsManagersLicenceCheckAndMusic()
    {
        Assert.NotNull(LoginManager.instance);
        Assert.NotNull(PlayfabLogin.instance);
        Assert.NotNull(PhotonLogin.instance);
        Assert.NotNull(ChatManager.instance);
        // The sign-up button is disabled at start because neither the Terms nor the Privacy toggle
        // is on yet.
        Assert.False(LoginManager.instance.SignUpButton.Interactable);
        var license = Find("LicenseCheck").GetComponent<LicenseCheck>();
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, license.YourID.text);
        Assert.True(license.RemainSeconds > 0);
        Assert.True(AudioManager.instance.Background.isPlaying);
    }
}

public class BoardTests : GameTest
{
    readonly GameManager game;
    readonly PieceManager board;

    /// <summary>
    /// Setting PlayerID and then switching to Red makes this client the side to move, so board
    /// clicks are accepted.
    /// </summary>
    public BoardTests()
    {
        game = LoadGame();
        board = game.PieceMg;
        game.PlayerID = PieceType.Red;
        game.SwitchPlayer(PieceType.Red);
    }

    /// <summary>
    /// Red pieces are GamePieces 0 to 6 and blue pieces follow from index 7, so Blue(3) is
    /// GamePieces[10].
    /// </summary>
    Piece Red(int i)
    {
        return board.GamePieces[i];
    }

    Piece Blue(int i)
    {
        return board.GamePieces[7 + i];
    }

    [Fact]
    public void PickingAPieceShowsPreviewsOnlyOnEmptySquaresInsideTheBoard()
    {
        Runner.Run("click Board/Red Piece 0/Body");

        // Right is taken by Red Piece 1, left and down are off the board.
        Assert.Equal(new[] { false, false, true, false }, Red(0).PreviewPieces.Select(p => p.activeSelf));
    }

    [Fact]
    public void AMoveChangesThePieceAndTheBoardAfterItsAnimation()
    {
        Runner.Run("click Board/Red Piece 0/Body", "click Board/Red Piece 0/Preview Up");
        // Right after the click the piece keeps its old position; position and board are updated
        // only when the move animation ends.
        Assert.Equal(new Vector2(0, 0), Red(0).Position);

        Runner.Run("wait 0.6");
        Assert.Equal(new Vector2(0, 1), Red(0).Position);
        // Board y maps to the world z axis, so square (0, 1) is at world (0, 0, 1).
        Assert.Equal(new Vector3(0, 0, 1), Red(0).BodyTransform.position);
        // The destination cell is marked and the source cell is cleared.
        Assert.Equal(1, board.GameBoard[0, 1]);
        Assert.Equal(0, board.GameBoard[0, 0]);
    }

    [Fact]
    public void FiveMovesPassTheTurn()
    {
        // Moving Red Piece 0 up five times uses up the turn.
        for (int i = 0; i < 5; ++i)
        {
            Assert.True(game.YourTurn.activeSelf);
            Runner.Run("click Board/Red Piece 0/Body", "click Board/Red Piece 0/Preview Up", "wait 0.6");
        }

        Assert.False(game.YourTurn.activeSelf);
        Assert.True(game.OpponentTurn.activeSelf);
        Assert.Equal("5", game.Players[1].RemainCount.text);
        Assert.False(board.Interactable);
    }

    [Fact]
    public void OnlyExactlyThreeOfTheMoversPiecesAroundCapture()
    {
        // Red(2) moves from (3, 5) down to (3, 4), completing three red pieces around Blue(0) at
        // (3, 3): (2, 3), (4, 3) and (3, 4).
        Play(() => Red(2).MoveDown(), (Blue(0), 3, 3), (Red(0), 2, 3), (Red(1), 4, 3), (Red(2), 3, 5));
        Assert.Equal(PieceState.Dead, Blue(0).State);
        Assert.False(Blue(0).gameObject.activeSelf);
        Assert.Equal(0, board.GameBoard[3, 3]);

        // Four around.
        Play(() => Red(2).MoveDown(), (Blue(0), 3, 3), (Red(0), 2, 3), (Red(1), 4, 3), (Red(3), 3, 2), (Red(2), 3, 5));
        Assert.Equal(PieceState.Alive, Blue(0).State);

        // On the border, three is all there can be on the board.
        Play(() => Red(2).MoveLeft(), (Blue(0), 0, 3), (Red(0), 0, 2), (Red(1), 0, 4), (Red(2), 2, 3));
        Assert.Equal(PieceState.Dead, Blue(0).State);

        // The mover's own piece, three of the other side around it.
        Play(() => Red(1).MoveDown(), (Red(0), 3, 3), (Blue(0), 2, 3), (Blue(1), 4, 3), (Blue(2), 3, 4), (Red(1), 5, 2));
        Assert.Equal(PieceState.Alive, Red(0).State);

        // A move received from the other player counts where it ends, as on the sender's board.
        Play(() => board.MovePieceRPC(2, "MoveDown", PieceType.Red), (Blue(0), 3, 3), (Red(0), 2, 3), (Red(1), 4, 3), (Red(2), 3, 2));
        Assert.Equal(PieceState.Alive, Blue(0).State);

        // A new balance stops the slider's running animation rather than adding to it.
        game.UpdateBalanceSlider(3, 1);
        game.UpdateBalanceSlider(1, 1);
        Runner.Run("wait 2");
        Assert.Equal(0.5f, game.GameBalanceSlider.fillAmount, 0.01f);
    }

    [Fact]
    public void ASideBelowThreePiecesEndsTheGameWithTheWinnersPopupAndCounts()
    {
        // Deactivating Blue 3 to 6 and then capturing Blue(0) leaves only Blue 1 and Blue 2, two
        // pieces, below the limit of three.
        Action capture = () =>
        {
            foreach (var i in new[] { 3, 4, 5, 6 })
                Blue(i).DeactivatePiece();
            Red(2).MoveDown();
        };

        // Initialize makes this client Blue, the side that falls below three here.
        Play(capture, (Blue(0), 3, 3), (Red(0), 2, 3), (Red(1), 4, 3), (Red(2), 3, 5));
        Assert.True(game.LosePopup.gameObject.activeSelf);
        Assert.Equal("1", game.LosePopup.LoseCount.text);
        Assert.Equal(GameState.NotPlaying, game.State);
        Assert.False(board.Interactable);

        Play(() =>
        {
            // Switching to Red for the second game makes the same capture a win for this client.
            game.PlayerID = PieceType.Red;
            capture();
        }, (Blue(0), 3, 3), (Red(0), 2, 3), (Red(1), 4, 3), (Red(2), 3, 5));
        Assert.True(game.WinPopup.gameObject.activeSelf);
        Assert.Equal("1", game.WinPopup.WinCount.text);
        // The loss from the first game stays in the profile after the second game is won.
        Assert.Equal(1, GameServer.Profile.Lose);
    }
}
