/*
 * An immutable pair of an app's uuid and name, both fixed when it is constructed.
 */
namespace Brimeto.AuthAPI
{
    public class AppInstallInformation
    {
        public AppInstallInformation(string uuid, string name)
        {
            Uuid = uuid;
            Name = name;
        }

        public string Uuid { get; }
        public string Name { get; }
    }
}
