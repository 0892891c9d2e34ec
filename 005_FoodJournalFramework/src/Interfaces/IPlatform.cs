/*
 * Read-only platform facts: app name and version, user id, platform and vision platform names, and
 * an email identifier.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IPlatform
	{
		string AppName { get; }
		string AppVersion { get; }
		string UniqueUserID { get; }
		string PlatformName { get; }
		string VisionPlatform { get; }
        string EmailIdentifier { get; }

    }
}
