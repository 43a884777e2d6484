// Stand-in for a Unity Rollbar plug-in (Rollbar.RollbarApi, Rollbar.Person): no-op, nothing is reported.
namespace Rollbar
{
    public class RollbarApi
    {
        static RollbarApi current;
        public string accessToken;
        public string environment;
        public Person user;

        public static RollbarApi instance(bool create) {
            if (current == null && create) current = new RollbarApi();
            return current;
        }
    }

    public class Person
    {
        public string id;
        public string email;
        public string username;
    }
}

namespace Rollbar.Client { internal static class __NamespacePlaceholder { } }

namespace Rollbar.Telemetry { internal static class __NamespacePlaceholder { } }
