// Stand-in for a Unity-lite Sentry client (global SentrySdk component and Sentry.User): no-op, nothing is reported.
using System;
using UnityEngine;

public class SentrySdk : MonoBehaviour
{
    public string Dsn;
    public string environment;
    public Action<Action<bool>> doHasInternetCheck;
    public Sentry.User user;

    public void sendAllPendingErrorsToServer() { }

    public static void AddBreadcrumb(string message) { }
}

namespace Sentry
{
    public class User
    {
        public string id;
        public string email;
        public string username;
    }
}
