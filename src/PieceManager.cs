/*
 * Runs a two-side game on a 7 by 7 grid and keeps GameBoard as a cell map, where 0 is an empty
 * cell and a piece stores its Type plus 1. A local mouse click on one of the player's own pieces
 * shows previews on its free orthogonal neighbours. Clicking a preview moves the piece and sends
 * the move to the other clients, whose coroutine replays it once their current piece has stopped.
 * Each finished move raises Piece.OnMove, which rebuilds the board from live pieces, removes
 * captured enemies and rechecks the piece balance that can end the game.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class holds the information and interactions between pieces,
/// Rules:
///     1. Move a piece by one step horizontally or vertically
///     2. Can't move in diagonal
/// </summary>
public class PieceManager : MonoBehaviourPunCallbacks
{
    // Controler
    public bool Interactable = true;
    public MovingState PlayerState;

    /// <summary>
    /// Indexed [x, y] from each piece's Position; 0 marks an empty cell, otherwise the cell holds
    /// (int)Type + 1, so type 0 is stored as 1 and type 1 as 2.
    /// </summary>
    public int[,] GameBoard = new int[7, 7];
    public List<Piece> GamePieces;
    /// <summary>
    /// Holds the last piece selected locally or moved by a remote RPC; while it is not Fixed, new
    /// clicks and incoming moves wait.
    /// </summary>
    private Piece CurrentlyPickedPiece;

    /// <summary>
    /// Clears every cell before placing pieces so no code from an earlier layout remains. The
    /// balance is checked right away, so a type with fewer than three pieces ends the game at once.
    /// </summary>
    public void Initialize()
    {
        for (int i = 0; i < 7; ++i)
        {
            for (int j = 0; j < 7; ++j)
            {
                GameBoard[i, j] = 0;
            }
        }
        foreach (Piece piece in GamePieces)
        {
            piece.gameObject.SetActive(true);
            piece.Initialize();
            GameBoard[(int)piece.Position.x, (int)piece.Position.y] = (int)piece.Type + 1;
        }
        UpdateGameBalance();
    }

    public GameObject GetRaycastObject()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit))
        {
            return hit.transform.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Rebuilt from scratch on each move from Alive pieces only, so dead pieces and old positions
    /// drop out. pt is the side that just moved, and only pieces of the other side can be captured.
    /// </summary>
    private void UpdatePieceBoard(PieceType pt)
    {
        int count;
        int[,] updatedBoard = new int[7, 7];

        foreach (Piece piece in GamePieces)
        {
            if (piece.State == PieceState.Alive)
            {
                updatedBoard[(int)piece.Position.x, (int)piece.Position.y] = (int)piece.Type + 1;
            }
        }

        // Capture
        foreach (Piece piece in GamePieces)
        {
            if(piece.Type != pt && piece.State != PieceState.Dead)
            {
                
                int xPiece = (int)piece.Position.x;
                int yPiece = (int)piece.Position.y;
                count = 0;
                
                if (xPiece > 0 && updatedBoard[xPiece-1, yPiece] == (int)pt + 1)
                    count+=1;
                if (xPiece < 6 && updatedBoard[xPiece + 1, yPiece] == (int)pt + 1)
                    count+=1;
                if (yPiece > 0 && updatedBoard[xPiece, yPiece-1] == (int)pt + 1)
                    count+=1;
                if (yPiece < 6 && updatedBoard[xPiece, yPiece + 1] == (int)pt + 1)
                    count+=1;
                
                // Capture needs exactly three neighbours of the mover's side. For example, an
                // enemy at (0,3) with movers at (1,3), (0,2) and (0,4) has count 3 and dies, while
                // a corner piece has only two neighbours and is never taken.
                if (count == 3)
                {
                    updatedBoard[xPiece, yPiece] = 0;
                    piece.State = PieceState.Dead;
                    piece.DeletePiece();
                }
            }           
        }

        GameBoard = updatedBoard;
        
        UpdateGameBalance();
    }

    /// <summary>
    /// Counts live pieces per type, so Type must cast to 0 or 1 to index typeCount. With counts {2,
    /// 5}, type 0 is below three and GameFinish(2) is called; type 0 is checked first, so it wins
    /// if both sides are short.
    /// </summary>
    public void UpdateGameBalance()
    {
        float[] typeCount = new float[2];
        foreach (Piece piece in GamePieces)
        {
            if(piece.State == PieceState.Alive)
                typeCount[(int)piece.Type]++;
        }
        GameManager.instance.UpdateBalanceSlider(typeCount[0], typeCount[1]);
        if (typeCount[0] < 3)
            GameManager.instance.GameFinish(2);
        else if (typeCount[1] < 3)
            GameManager.instance.GameFinish(1);
        return;
    }

    void DebugTest()
    {
        string board = "{";
        for(int x = 0; x< 7; ++x)
        {
            for(int y = 0; y < 7; ++y)
            {
                board += GameBoard[x, y] + ", ";
            }
            board += "\n";
        }
        board += "}";
        print(board);
    }

    void Start()
    {
        
    }

    public override void OnEnable()
    {
        // Piece.OnMove is reached through the type itself, so this subscription must pair with the
        // removal in OnDisable to keep a disabled manager from handling moves.
        Piece.OnMove += this.UpdatePieceBoard;
        
    }

    public override void OnDisable()
    {
        Piece.OnMove -= this.UpdatePieceBoard;
        
    }

    void Update()
    {
        if (!Interactable) return;
        if (Input.GetMouseButtonDown(0))
        {
            // Getting object cliked
            GameObject clickedObject = GetRaycastObject();

            // Previews are hidden on every click, so clicking anywhere else cancels the current
            // selection.
            if (CurrentlyPickedPiece != null)
                CurrentlyPickedPiece.DisableAllPreviewPiece();

            // Clicks are ignored while the picked piece is still moving. This also blocks input
            // during a remote move, because the RPC routine sets CurrentlyPickedPiece.
            if (clickedObject != null)
            {
                // Make sure that we can't do any moves when we are moving
                if (CurrentlyPickedPiece == null || (CurrentlyPickedPiece != null && CurrentlyPickedPiece.MState == MovingState.Fixed))
                {
                    // Check status of the clicked object
                    if (clickedObject.tag == "Red Piece" || clickedObject.tag == "Blue Piece")
                    {
                        // Colliders sit on child objects, so the Piece component is read from the
                        // parent.
                        Piece piece = clickedObject.transform.parent.GetComponent<Piece>();
                        if (piece.Type == GameManager.instance.PlayerID && piece.MState == MovingState.Fixed)
                        {
                            int x = (int)piece.Position.x, y = (int)piece.Position.y;
                            // Preview slots 0 to 3 map to x+1, x-1, y+1 and y-1. Each slot is
                            // shown only inside the grid and on an empty cell, so a piece at x = 6
                            // never offers slot 0.
                            piece.ActivatePreviewPiece(0, (x != 6 && GameBoard[x + 1, y] == 0));
                            piece.ActivatePreviewPiece(1, (x != 0 && GameBoard[x - 1, y] == 0));
                            piece.ActivatePreviewPiece(2, (y != 6 && GameBoard[x, y + 1] == 0));
                            piece.ActivatePreviewPiece(3, (y != 0 && GameBoard[x, y - 1] == 0));
                            CurrentlyPickedPiece = piece;

                            return;
                        }

                        
                    }
                    else if (clickedObject.tag == "Preview Piece")
                    {
                        Piece piece = clickedObject.transform.parent.GetComponent<Piece>();

                        // An unknown preview name leaves rpcType empty; the receiver's switch then
                        // reaches default and drops the move.
                        string rpcType = "";
                        switch (clickedObject.name)
                        {
                            case "Preview Left":
                                piece.MoveLeft();
                                rpcType = "MoveLeft";
                                break;
                            case "Preview Right":
                                piece.MoveRight();
                                rpcType = "MoveRight";
                                break;
                            case "Preview Up":
                                piece.MoveUp();
                                rpcType = "MoveUp";
                                break;
                            case "Preview Down":
                                piece.MoveDown();
                                rpcType = "MoveDown";
                                break;
                        }

                        piece.DisableAllPreviewPiece();

                        GameManager.instance.OnMovePiece((int)piece.Type);

                        // Send RPC
                        int index = 0;
                        // The index is found by matching object names, so names must be unique and
                        // GamePieces must be in the same order on every client. With no match,
                        // index stays 0.
                        for (int i = 0; i < GamePieces.Count; ++i)
                        {
                            if(GamePieces[i].gameObject.name == piece.gameObject.name)
                            {
                                index = i;
                                break;
                            }
                        }
                        photonView.RPC("MovePieceRPC", RpcTarget.Others, index, rpcType, piece.Type);
                    }
                }
            }
        }
    }

    [PunRPC]
    public void MovePieceRPC(int index, string moveType, PieceType pieceType)
    {
        StartCoroutine(Routine_MovePieceRPC(index, moveType, pieceType));
    }

    IEnumerator Routine_MovePieceRPC(int index, string moveType, PieceType pieceType)
    {
        bool bWait = true;

        while (bWait) 
        {
            // Waits while the local or previously replayed piece is still moving. The condition is
            // checked before the yield, so even with nothing moving the replay is delayed by one
            // 0.2 second wait.
            bWait = CurrentlyPickedPiece == null? false: (CurrentlyPickedPiece.MState == MovingState.Fixed? false:true);
            yield return new WaitForSeconds(0.2f);
        }

        if (index < 0 || index >= GamePieces.Count)
            yield break;

        Piece movedPiece = GamePieces[index];
        // Rejects moves of the wrong type, of this player's own type, or of dead pieces, so an
        // incoming RPC cannot move the local player's pieces.
        if (movedPiece == null || movedPiece.Type != pieceType || pieceType == GameManager.instance.PlayerID || movedPiece.State != PieceState.Alive)
            yield break;

        switch (moveType)
        {
            case "MoveLeft":
                GamePieces[index].MoveLeft();
                break;
            case "MoveRight":
                GamePieces[index].MoveRight();
                break;
            case "MoveUp":
                GamePieces[index].MoveUp();
                break;
            case "MoveDown":
                GamePieces[index].MoveDown();
                break;
            default:
                yield break;
        }

        // Marking the replayed piece as picked makes Update and later RPCs wait until it reaches
        // Fixed.
        CurrentlyPickedPiece = GamePieces[index];

        GameManager.instance.OnMovePiece((int)pieceType);
        // The capture pass runs through Piece.OnMove when the move ends, here as on the sender.
    }
}
