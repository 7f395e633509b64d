// Stand-in for the game's platform layer (Splatform): the local user of a distribution platform
// with its user id. No sign-in service is reached.
namespace Splatform
{
    public class PlatformUser
    {
        public string PlatformUserID = "Local_0";
    }

    public class DistributionPlatform
    {
        public PlatformUser LocalUser = new PlatformUser();
    }

    public static class PlatformManager
    {
        public static DistributionPlatform DistributionPlatform { get; } = new DistributionPlatform();
    }
}
