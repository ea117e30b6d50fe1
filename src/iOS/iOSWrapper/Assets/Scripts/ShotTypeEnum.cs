/// <summary>
/// Two shot kinds: Normal, with value 0, and Alternate, with value 1.
/// </summary>
public enum ShotTypeEnum
{
	Normal,
	Alternate
}
