using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;

namespace DorneLio.Tests.Helpers
{
    public class MemoryPreferences : IPreferencesInteractor
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public bool AddPreference(string key, string value) { Values[key] = value; return true; }
        public void RemovePreference(string key) => Values.Remove(key);
        public string RetrievePreference(string key) => Values.TryGetValue(key, out var v) ? v : "";
    }

    public class MemoryCredentials : ICredentialInteractor
    {
        public ICredential Stored = new EmptyCredential();
        public bool AddCredential(ICredential credential) { Stored = credential; return true; }
        public ICredential RetrieveLocalCredential(CredentialType credType, string deviceId) => Stored;
        public bool DeleteCredential(ICredential credential, string deviceId) { Stored = new EmptyCredential(); return true; }
    }

    public class FixedNetwork : INetworkUtilities
    {
        public bool Reachable = true;
        public bool IsNetworkReachable() => Reachable;
    }

    public static class FreePort
    {
        public static int Next()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
