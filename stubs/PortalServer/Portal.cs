// Stand-in for the site's registration portal (the server behind
// /services/client/api/userguidcheck2 that P10CredentialRegInteractor posts to). It keeps the
// user GUIDs registered while it runs and answers as the app expects; it is not the real portal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PortalServer
{
    public class Portal
    {
        public const string RegistrationPath = "/services/client/api/userguidcheck2";

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<Guid> _registered = new HashSet<Guid>();
        private readonly Regex _guidField = new Regex("\"(UserGuid|DeviceUID)\"\\s*:\\s*\"\\(?([0-9a-fA-F-]{36})\\)?\"");

        public int Port { get; }

        public Portal(int port)
        {
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {request.ContentType}: {body}");

            int status;
            string answer;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != RegistrationPath)
            {
                status = 404;
                answer = "";
            }
            else if (request.ContentType == null || !request.ContentType.StartsWith("application/json"))
            {
                status = 415;
                answer = "";
            }
            else
            {
                status = 200;
                answer = Register(body);
            }

            Console.WriteLine($"  -> {status} {answer}");
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Register(string body)
        {
            Guid userGuid = Guid.Empty;
            bool hasDevice = false;
            foreach (Match field in _guidField.Matches(body))
            {
                if (field.Groups[1].Value == "UserGuid")
                {
                    Guid.TryParse(field.Groups[2].Value, out userGuid);
                }
                else
                {
                    hasDevice = Guid.TryParse(field.Groups[2].Value, out _);
                }
            }

            if (userGuid == Guid.Empty || !hasDevice)
            {
                return "{\"Status\":false,\"Message\":\"Request not understood\"}";
            }

            lock (_registered)
            {
                return _registered.Add(userGuid) ? "{\"Status\":true}" : "{\"Status\":false}";
            }
        }
    }
}
