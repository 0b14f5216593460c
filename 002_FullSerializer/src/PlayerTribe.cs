/// <summary>
/// The tribes a player can join, by tribe id (CotSTribeSelect indexes them 0-2).
/// </summary>
public static class PlayerTribe
{
	// AquaMarines names the highest valid tribe id.
	public enum Tribes { JOY, FURY, FEAR, AquaMarines = FEAR }
}
