/// <summary>
/// A pair of values, compared by value. First and Second name the two parts; Item1 and Item2
/// are the same parts under their framework names.
/// </summary>
public class Tuple<T1, T2> : System.Tuple<T1, T2>
{
	public Tuple(T1 first, T2 second) : base(first, second)
	{
	}

	public T1 First => Item1;

	public T2 Second => Item2;
}

/// <summary>
/// Creates pairs with the part types inferred from the arguments.
/// </summary>
public static class Tuple
{
	public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second)
	{
		return new Tuple<T1, T2>(first, second);
	}
}
