using System;
using System.Threading.Tasks;
using Windows.Data.Json;
using BradaTra.Diagnostics;
using Network.Http;


namespace BradaTra
{
    /// <summary>
    /// Facade over one shared instance; callers use the static members, which all read the Lazy
    /// instance, never one built with the public constructor.
    /// </summary>
    public class Metrics
    {
        /// <summary>
        /// ExecutionAndPublication runs the factory once even under concurrent first access, so
        /// every thread sees the same instance.
        /// </summary>
        private static readonly Lazy<Metrics> LazyInstance = new Lazy<Metrics>(() =>
        {
            return new Metrics();
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public Metrics()
        {
        }

        private static Metrics Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// true : Metrics will write logs then call the API.
        /// false: Tracking is skipped.
        /// default: true.
        /// </summary>
        public static bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Host,NotNull,just the base Url,like 'https://metrics.example'
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// Token Entity
        /// </summary>
        public Token Token { get; set; }
        /// <summary>
        /// App Entity
        /// </summary>
        public App App { get; set; }
        /// <summary>
        /// Device Entity
        /// </summary>
        public Device Device { get; set; }
        /// <summary>
        /// set some Properties,just call this before using others.
        /// </summary>
        /// <param name="host">The 'Host' Property</param>
        /// <param name="token">The 'Token' Property</param>
        /// <param name="app">The 'App' Property</param>
        /// <param name="device">The 'Device' Property</param>
        public static void Initialize(string host, Token token, App app, Device device)
        {
            // Fields are assigned one by one without a lock; a concurrent Track can see a partly
            // initialized set and fail the null checks.
            Instance.Host = host;
            Instance.Token = token;
            Instance.App = app;
            Instance.Device = device;
        }

        /// <summary>
        /// Retrieve the server's timestamp
        /// </summary>
        /// <returns>server's timestamp,null if failed.</returns>
        public async static Task<long?> Timestamp()
        {
            return await Instance.GetTimestamp().ConfigureAwait(false);
        }
        /// <summary>
        /// Track an Event
        /// </summary>
        /// <param name="user">Who produced this event,e.g. an e-mail address,'gaga','312231'</param>
        /// <param name="evtId">Event'Id</param>
        /// <param name="content">Event'Content {Launch,Login,...}</param>
        /// <param name="startAt">The sTime of this event</param>
        /// <param name="duration">After this event started,how long it last for</param>
        /// <returns></returns>
        public static bool Track(string user, int evtId, string content = "", long startAt = 0, long duration = 0)
        {
            if (!IsEnabled)
            {
                Debug.WriteLine("Track:Disabled");
                return false;
            }

            return Task.Run(() => TrackAsync(user, evtId, content, startAt, duration)).Result;
        }
        /// <summary>
        /// Track an Event
        /// </summary>
        /// <param name="user">Who produced this event,e.g. an e-mail address,'gaga','312231'</param>
        /// <param name="evtId">Event'Id</param>
        /// <param name="content">Event'Content {Launch,Login,...}</param>
        /// <param name="startAt">The sTime of this event</param>
        /// <param name="duration">After this event started,how long it last for</param>
        /// <returns></returns>
        public static async Task<bool> TrackAsync(string user, int evtId, string content = "", long startAt = 0, long duration = 0)
        {
            if (!IsEnabled)
            {
                Debug.WriteLine("Track:Disabled");
                return false;
            }

            // Logs the user value as given, so whatever identifies the user reaches every
            // LogReceived subscriber.
            Debug.WriteLine($"Track, user:{user}, event:[{evtId}, {content}, {startAt}, {duration}]");

            // Not ConfigureAwait(false), unlike Timestamp, so the continuation resumes on the
            // caller's context.
            return await Instance.TrackEvent(user, new Event
            {
                Id = evtId,
                Content = content,
                StartAt = startAt,
                Duration = duration
            });
        }

        private async Task<long?> GetTimestamp()
        {
            // App and Device are not needed for this call, only Token and Host.
            if (Token == null || string.IsNullOrEmpty(Host))
            {
                Debug.WriteLine("Before calling GetTimestamp, please set the 'Token' and 'Host' Property.");
                return null;
            }
            string path = "/xiaowei/client/v1/timestamp";

            // Host is joined with the path by plain concatenation; a trailing slash on Host yields
            // a double slash.
            try
            {
                string json = await HttpRequest.GetAsync(Host + path, Token.Type, Token.Value, null);
                JsonObject jo = JsonObject.Parse(json);
                // The number is read as a double then truncated; a missing or non-numeric field
                // throws and falls to null.
                return (long)jo.GetNamedNumber("timestamp");
            }
            catch
            {
                return null;
            }
        }
        private async Task<bool> TrackEvent(string user, Event evt)
        {
            Debug.WriteLine("TraceEvent:start");
            string path = "/xiaowei/client/v1/event";

            // Missing setup gives false, the same result as a failed or rejected request.
            if (Token == null || App == null || Device == null || string.IsNullOrEmpty(Host))
            {
                Debug.WriteLine("Before calling TrackEvent, please set the 'Host', 'Token', 'App', 'Device' Properties.");

                Debug.WriteLine("TraceEvent:end with wrong parameters");
                return false;
            }

            JsonObject app = new JsonObject();
            app.SetNamedValue("id", JsonValue.CreateStringValue(App.Id));
            app.SetNamedValue("name", JsonValue.CreateStringValue(App.Name));
            app.SetNamedValue("version", JsonValue.CreateStringValue(App.Version));

            JsonObject device = new JsonObject();
            device.SetNamedValue("ssid", JsonValue.CreateStringValue(Device.Ssid));
            device.SetNamedValue("sn", JsonValue.CreateStringValue(Device.Sn));

            JsonObject eventnode = new JsonObject();
            eventnode.SetNamedValue("id", JsonValue.CreateNumberValue(evt.Id));
            eventnode.SetNamedValue("content", JsonValue.CreateStringValue(evt.Content));
            // Long values go through double; beyond 2^53 they lose precision.
            eventnode.SetNamedValue("startAt", JsonValue.CreateNumberValue(evt.StartAt));
            eventnode.SetNamedValue("duration", JsonValue.CreateNumberValue(evt.Duration));

            JsonObject body = new JsonObject();
            body.SetNamedValue("app", app);
            body.SetNamedValue("device", device);
            body.SetNamedValue("event", eventnode);
            body.SetNamedValue("user", JsonValue.CreateStringValue(user));

            try
            {
                string json = await HttpRequest.PostAsync(Host + path, Token.Type, Token.Value, body.ToString(), null);
                Debug.WriteLine("TrackEvent, " + json);
                JsonObject jo = JsonObject.Parse(json);
                // Success is decided by the "code" field in the body equal to 201, not by the HTTP
                // status.
                bool ok = 201 == (int)jo.GetNamedNumber("code");
                Debug.WriteLine("TraceEvent:end with OK");
                return ok;
            }
            catch (Exception)
            {
                Debug.WriteLine("TraceEvent:end with Crashed");
                return false;
            }
        }
    }
}
