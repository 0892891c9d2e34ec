/*
 * Two fixed-number enums: ExerciseWord holds words and exercise variants numbered 0 to 24, and
 * ExerciseIcon holds icon choices numbered 0 to 26. Every value is numbered explicitly, so a name
 * can be moved without its number changing. The semicolon after ExerciseWord's closing brace is
 * allowed by C# and has no effect.
 */
namespace FoodJournal.Framework.Enums
{
	public enum ExerciseWord
	{
		Difficult = 0,
		VerySlow = 1,
		Slow = 2,
		Moderate = 3,
		Fast = 4,
		VeryFast = 5,

		Jogging = 6,
		Workout = 7,

		Hatha = 8,
		Nadisodhana = 9,
		SuryaNamaskar = 10,

		Light = 11,
		Vigorous = 12,
		Freestyle = 13,
		Recreational = 14,
		Baseball = 15,
		Baseball_College = 16,
		Baseball_NonCompetitive = 17,
		Bicycling_FasterThan20MPH = 18,
		Bicycling_Faster_than15_lessthan20MPH = 19,
		Bicycling_Faster_than10_lessthan12MPH = 20,
		Calisthenics_Heavy = 21,
		Calisthenics_Moderate = 22,
		RakingLeaves = 23,
		Treadmill = 24
	};

	/// <summary>
	/// Workout's text-only constructor uses None, so zero means no icon has been picked.
	/// </summary>
	public enum ExerciseIcon
	{
		None = 0,
		Basketball = 1,
		Boxing = 2,
		Cycling = 3,
		Dancing = 4,
		Gym = 5,
		Hockey = 6,
		MartialArts = 7,
		Pilates = 8,
		RockClimbing = 9,
		Rugby = 10,
		Running = 11,
		Soccer = 12,
		Swimming = 13,
		Tennis = 14,
		Walking = 15,
		WaterAerobics = 16,
		Yoga = 17,
		AmericanFootball = 18,
		Calisthenics = 19,
		Carpentry = 20,
		Fishing = 21,
		Frisbee = 22,
		Gardening = 23,
		Housework = 24,
		Lifting = 25,
		ShootingHoops = 26
	}
}
