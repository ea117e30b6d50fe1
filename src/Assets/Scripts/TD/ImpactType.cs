/// <summary>
/// Two impact kinds, ship and ship1, values 0 and 1.
/// </summary>
public enum ImpactType
{
	ship,
	ship1
}
