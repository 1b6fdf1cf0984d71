/*
 * Defines a delegate type for a caller-supplied test of whether two values are equal.
 */
namespace Transfer.Utils.Generics
{
	public delegate bool EqualsComparer<T>(T x, T y);
}
