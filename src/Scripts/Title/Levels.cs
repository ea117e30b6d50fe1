/*
 * An int-keyed dictionary of LevelDescriptor that adds nothing to Dictionary.
 */
using System.Collections.Generic;

public class Levels : Dictionary<int, LevelDescriptor>
{
	public Levels ()
	{
	}
}
