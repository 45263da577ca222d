/// <summary>
/// Wraps an sbyte array and converts implicitly both ways, so SearchNode can store cell snapshots.
/// </summary>
public struct IntArray
{
	private sbyte[] value;

	private IntArray (sbyte[] value)
	{
		this.value = value;
	}

	public static implicit operator sbyte[] (IntArray t) { return t.value; }
	public static implicit operator IntArray (sbyte[] value) { return new IntArray (value); }
}
