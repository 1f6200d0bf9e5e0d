// Stand-in for the CRPC panel library (Crestron.CRPC, Crestron.CRPC.Common, CRPCConnectionHelper):
// the types this program names, and a connection that answers a panel's JSON requests by calling
// the [CrpcMember] methods and properties of the objects added to it, and sends each raised
// [CrpcMember] event as a JSON message. Shapes:
//   request {"id":1,"method":"<object>.<member>","params":[...]}
//   reply   {"id":1,"result":...} or {"id":1,"error":"..."}
//   event   {"method":"<object>.<event>","params":{...}}
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using Crestron.CRPC;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public delegate void simplsharpstringcallback(string s);
    public delegate void CrpcEventHandler<T>(object sender, T args);

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class CrpcMemberAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CrpcCategoryAttribute : Attribute
    {
        public CrpcCategoryAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CrpcObjectAttribute : Attribute
    {
        public CrpcObjectAttribute(string id) { }
        public string Version { get; set; }
    }
}

namespace Crestron.CRPC.Common
{
    public interface IMediaPlayer { }
    public interface IMenu { }

    public class MediaPlayerBusy { }
    public class MediaPlayerStatusMsg { }
    public class MediaPlayerRating { }

    public class MenuBusy
    {
        public bool on;
        public int timeoutSec;
    }

    public class MenuStatusMsg
    {
        public string text;
        public int timeoutSec;
        public string userInputRequired;
        public string initialUserInput;
        public bool show;
        public string[] textForItems;
        public bool localExit;
    }

    public class MenuItem
    {
        public string L1;
        public string L2;
    }

    /// <summary>The changed properties, sent as the event's params themselves.</summary>
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(Dictionary<string, object> changes) { Changes = changes; }
        public Dictionary<string, object> Changes { get; private set; }
    }

    public class BusyEventArgs : EventArgs
    {
        public BusyEventArgs(bool on, int timeoutSec) { this.on = on; this.timeoutSec = timeoutSec; }
        public bool on { get; private set; }
        public int timeoutSec { get; private set; }
    }

    public class StatusMsgEventArgs : EventArgs
    {
        public StatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput,
            bool show, string[] textForItems, bool localExit)
        {
            this.text = text;
            this.timeoutSec = timeoutSec;
            this.userInputRequired = userInputRequired;
            this.initialUserInput = initialUserInput;
            this.show = show;
            this.textForItems = textForItems;
            this.localExit = localExit;
        }
        public string text { get; private set; }
        public int timeoutSec { get; private set; }
        public string userInputRequired { get; private set; }
        public string initialUserInput { get; private set; }
        public bool show { get; private set; }
        public string[] textForItems { get; private set; }
        public bool localExit { get; private set; }
    }

    public class MediaPlayerStateChangedEventArgs : StateChangedEventArgs
    {
        public MediaPlayerStateChangedEventArgs(Dictionary<string, object> changes) : base(changes) { }
    }

    public class MenuStateChangedEventArgs : StateChangedEventArgs
    {
        public MenuStateChangedEventArgs(Dictionary<string, object> changes) : base(changes) { }
    }

    public class MediaPlayerBusyEventArgs : BusyEventArgs
    {
        public MediaPlayerBusyEventArgs(bool on, int timeoutSec) : base(on, timeoutSec) { }
    }

    public class MenuBusyEventArgs : BusyEventArgs
    {
        public MenuBusyEventArgs(bool on, int timeoutSec) : base(on, timeoutSec) { }
    }

    public class MediaPlayerStatusMsgEventArgs : StatusMsgEventArgs
    {
        public MediaPlayerStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput,
            bool show, string[] textForItems, bool localExit)
            : base(text, timeoutSec, userInputRequired, initialUserInput, show, textForItems, localExit) { }
    }

    public class MenuStatusMsgEventArgs : StatusMsgEventArgs
    {
        public MenuStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput,
            bool show, string[] textForItems, bool localExit)
            : base(text, timeoutSec, userInputRequired, initialUserInput, show, textForItems, localExit) { }
    }

    public class MediaPlayerStateChangedByBrowseContextEventArgs : EventArgs
    {
        public MediaPlayerStateChangedByBrowseContextEventArgs(int instance) { this.instance = instance; }
        public int instance { get; private set; }
    }

    public class MenuUpdateEventArgs : EventArgs
    {
        public MenuUpdateEventArgs(int start, int count) { this.start = start; this.count = count; }
        public int start { get; private set; }
        public int count { get; private set; }
    }

    public class MenuClearEventArgs : EventArgs { }
}

namespace CRPCConnectionHelper
{
    public class CRPCConnection
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly Dictionary<string, object> _objects = new Dictionary<string, object>();
        simplsharpstringcallback _send;

        public void Initialize(simplsharpstringcallback send, int port, int id, bool isServer, bool useJoin)
        {
            _send = send;
        }

        public void AddObject<T>(T obj, string name, bool isPublic) { Add(name, obj); }

        public void AddChildObject<T>(T obj, string name, string parentName, bool isPublic) { Add(name, obj); }

        void Add(string name, object obj)
        {
            lock (_objects) _objects[name] = obj;
            foreach (var ev in obj.GetType().GetEvents().Where(e => e.IsDefined(typeof(CrpcMemberAttribute))))
            {
                var argsType = ev.EventHandlerType.GetGenericArguments()[0];
                var make = typeof(CRPCConnection).GetMethod("Forwarder", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(argsType);
                ev.AddEventHandler(obj, (Delegate)make.Invoke(this, new object[] { name + "." + ev.Name }));
            }
        }

        CrpcEventHandler<T> Forwarder<T>(string method)
        {
            return (sender, args) => Send(new Dictionary<string, object> { { "method", method },
                { "params", args is StateChangedEventArgs ? ((StateChangedEventArgs)(object)args).Changes : (object)args } });
        }

        void Send(Dictionary<string, object> message)
        {
            if (_send != null) _send(JsonSerializer.Serialize(message, Options));
        }

        /// <summary>Answers one request; a missing object or member, or a failed call, is answered with an error.</summary>
        public void OnJoinData(string data)
        {
            object id = null;
            try
            {
                var request = JsonDocument.Parse(data).RootElement;
                JsonElement e;
                if (request.TryGetProperty("id", out e)) id = e.Clone();
                var method = request.GetProperty("method").GetString();
                var ps = request.TryGetProperty("params", out e) && e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToArray() : new JsonElement[0];
                int dot = method.LastIndexOf('.');
                object target;
                lock (_objects)
                    if (dot < 0 || !_objects.TryGetValue(method.Substring(0, dot), out target))
                        throw new ArgumentException("no such object: " + method);
                var result = Call(target, method.Substring(dot + 1), ps);
                Send(new Dictionary<string, object> { { "id", id }, { "result", result } });
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException) ex = ex.InnerException;
                Send(new Dictionary<string, object> { { "id", id }, { "error", ex.Message } });
            }
        }

        static object Call(object target, string member, JsonElement[] ps)
        {
            var type = target.GetType();
            var m = type.GetMethods().FirstOrDefault(x => x.Name == member && x.GetParameters().Length == ps.Length && x.IsDefined(typeof(CrpcMemberAttribute)));
            if (m != null)
                return m.Invoke(target, m.GetParameters().Select((p, i) => ps[i].Deserialize(p.ParameterType, Options)).ToArray());
            var prop = type.GetProperty(member);
            if (prop != null && ps.Length == 0 && prop.IsDefined(typeof(CrpcMemberAttribute)))
                return prop.GetValue(target);
            throw new MissingMemberException(type.Name, member);
        }
    }
}
