/// <summary>
/// A tutorial step that waits for a piece to be put in one place; hint objects ask it whether the
/// held piece is there.
/// </summary>
public interface ICheckPiecePosition
{
    bool CheckPiecePosition(BlockPiece p);
}
