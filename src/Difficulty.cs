/// <summary>
/// The opponent's level; Game copies CommonScript.raceDifficulty onto its Engine.
/// </summary>
public enum Difficulty
{
	EASY,
	MEDIUM,
	HARD
}
