/// <summary>
/// The ships, in the order of the ship selection (RoomManager.setShip).
/// </summary>
public enum Ships
{
	Pegleg,
	Buzz,
	Ink,
	Leap,
	Mole,
	Oink,
	Seabiscuit
}
