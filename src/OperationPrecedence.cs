namespace BrateLin
{
	/// <summary>
	/// Приоритеты операторов Excel, от высшего к низшему
	/// </summary>
	public enum OperationPrecedence
	{
		/// <summary>
		/// Declaration order is the precedence order, and the first member binds tightest.
		/// </summary>
		ReferenceOperators,
		Percent,
		Exponentiation,
		MultiplicationAndDivision,
		AdditionAndSubtraction,
		Concatenation,
		Comparison
	}
}
