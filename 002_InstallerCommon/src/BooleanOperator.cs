/// <summary>
/// Two ways to combine conditions: all must hold (And) or any (Or).
/// </summary>
public enum BooleanOperator
{
    And,
    Or
}
