/// <summary>
/// Three match formats, from one against one up to three against three.
/// </summary>
public enum GamePlayersType
{
	_1v1,
	_2v2,
	_3v3
}
