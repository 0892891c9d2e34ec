namespace FoodJournal.Framework.Enums
{
	/// <summary>
	/// Numbered word list; the values are persisted, so append new ones only.
	/// </summary>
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
		Recreational = 14
	};

	/// <summary>
	/// Persisted in saved workouts; None means no icon.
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
		Yoga = 17
	}
}
