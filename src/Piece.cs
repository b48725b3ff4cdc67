/*
 * A game piece on a 7×7 grid with coordinates 0 to 6 on each axis, whose grid coordinates in
 * Position are kept apart from its world transform. Awake records the starting grid and world
 * positions so that Initialize can reset to them. Each Move method checks the step with CheckMove
 * and plays an animation that offsets BodyTransform. UpdateMove then folds that offset into the
 * root transform, applies the step to Position and raises the static OnMove event with the piece's
 * Type.
 */
using UnityEngine;

public enum PieceType { Red, Blue }
public enum PieceState { Alive, Dead }
public enum MovingState { Fixed, Moving }

public class Piece : MonoBehaviour
{
    public delegate void PieceEvent(PieceType p);

    public PieceType Type;
    public PieceState State;
    public MovingState MState;
    public Vector2 Position;
    private Vector2 InitPosition = Vector2.zero;
    private Vector3 InitPosition3 = Vector3.zero;
    /// <summary>
    /// Static, so one delegate serves every piece; UpdateMove invokes it directly, so it needs a
    /// subscriber before any move completes.
    /// </summary>
    public static PieceEvent OnMove;
    public Animator PieceAnimator;
    public Transform BodyTransform;

    public GameObject[] PreviewPieces;

    public void Initialize()
    {
        MState = MovingState.Fixed;
        State = PieceState.Alive;

        Position = InitPosition;
        transform.position = InitPosition3;
        // Resetting the dissolve amount to 0 shows a previously dissolved piece in full again.
        BodyTransform.GetComponent<MeshRenderer>().material.SetFloat("_DissolveAmount", 0.0f);
    }

    public bool CheckMove(Vector2 delta)
    {
        var tempPosition = Position + delta;

        // Bounds are inclusive: from (6, 3) a step of (1, 0) gives x = 7 and is refused, from (5,
        // 3) it gives 6 and is allowed.
        if (tempPosition.x < 0.0f || tempPosition.x > 6.0f)
        {
            return false;
        }

        if (tempPosition.y < 0.0f || tempPosition.y > 6.0f)
        {
            return false;
        }

        return true;
    }

    public void UpdateMove(Vector2 delta)
    {
        Position += delta;
        // Adding the animated body offset to the root and zeroing it moves the root one cell while
        // the visible body stays put.
        transform.position += BodyTransform.localPosition;
        BodyTransform.localPosition = Vector3.zero;
        OnMove(Type);
        MState = MovingState.Fixed;
    }

    public void ActivatePreviewPiece(int index, bool flag)
    {
        // index must lie within PreviewPieces.
        PreviewPieces[index].SetActive(flag);
    }

    public void DisableAllPreviewPiece()
    {
        foreach (var item in PreviewPieces)
        {
            item.SetActive(false);
        }
    }

    public void MoveUp()
    {
        if (!CheckMove(new Vector2(0.0f, 1.0f)))
            return;

        // MState stays Moving until UpdateMove sets it back to Fixed; the Animator is enabled
        // before Play.
        MState = MovingState.Moving;
        PieceAnimator.enabled = true;
        PieceAnimator.Play("MoveUp");
    }
    public void MoveDown()
    {
        if (!CheckMove(new Vector2(0.0f, -1.0f)))
            return;

        MState = MovingState.Moving;
        PieceAnimator.enabled = true;
        PieceAnimator.Play("MoveDown");
    }

    public void MoveLeft()
    {
        if (!CheckMove(new Vector2(-1.0f, 0.0f)))
            return;

        MState = MovingState.Moving;
        PieceAnimator.enabled = true;
        PieceAnimator.Play("MoveLeft");
    }

    public void MoveRight()
    {
        if (!CheckMove(new Vector2(1.0f, 0.0f)))
            return;

        MState = MovingState.Moving;
        PieceAnimator.enabled = true;
        PieceAnimator.Play("MoveRight");
    }

    public void DeletePiece()
    {
        // Starts the dissolve effect on the child only; State is left unchanged until
        // DeactivatePiece.
        GetComponentInChildren<BeautifulDissolves.Dissolve>().TriggerDissolve();
    }

    public void DeactivatePiece()
    {
        State = PieceState.Dead;
        gameObject.SetActive(false);
    }


    void Awake()
    {
        // Captured in Awake, before any Initialize, so a reset returns the piece to where it was
        // placed in the scene.
        InitPosition = Position;
        InitPosition3 = transform.position;
    }

    void Update()
    {

    }
}
