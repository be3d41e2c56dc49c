/// <summary>
/// Seven player actions: four moves, two turns and placing a piece.
/// </summary>
public enum Controls {
	MoveLeft, MoveRight, MoveUp, MoveDown, RotateLeft, RotateRight, Place
}
