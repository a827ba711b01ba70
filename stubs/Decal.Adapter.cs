// Stand-in for the Decal plugin host, which runs inside the game client and can't be had here.
// It holds only what the plugin calls and the few calls a host makes; a Hud keeps its text in place
// of drawing it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Decal.Adapter.Wrappers;

namespace Decal.Adapter
{
    [AttributeUsage(AttributeTargets.Class)]
    public class WireUpBaseEventsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class BaseEventAttribute : Attribute
    {
        public string EventName;
        public BaseEventAttribute(string eventName) { EventName = eventName; }
    }

    public class ChatParserInterceptEventArgs : EventArgs
    {
        public string Text;
        public bool Eat;
    }

    public class NetworkMessageEventArgs : EventArgs
    {
        public Message Message;
    }

    public class Message
    {
        public int Type;
        public Dictionary<string, object> Fields = new Dictionary<string, object>();

        public T Value<T>(string name)
        {
            return (T)Convert.ChangeType(Fields[name], typeof(T));
        }
    }

    public abstract class PluginBase
    {
        public PluginHost Host = new PluginHost();

        protected abstract void Startup();
        protected abstract void Shutdown();

        public void Start() { Startup(); }
        public void Stop() { Shutdown(); }

        // Calls each method marked [BaseEvent(eventName)] with (plugin, args), when the class is
        // marked [WireUpBaseEvents].
        public void Raise(string eventName, EventArgs args)
        {
            if (!GetType().IsDefined(typeof(WireUpBaseEventsAttribute))) {
                return;
            }
            foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (method.GetCustomAttribute<BaseEventAttribute>()?.EventName == eventName) {
                    method.Invoke(this, new object[] { this, args });
                }
            }
        }
    }
}

namespace Decal.Adapter.Wrappers
{
    public class PluginHost
    {
        public RenderService Render = new RenderService();
    }

    public class RenderService
    {
        public List<Hud> Huds = new List<Hud>();

        public Hud CreateHud(Rectangle region)
        {
            Hud hud = new Hud();
            Huds.Add(hud);
            return hud;
        }
    }

    public class Hud
    {
        public bool Enabled;
        public bool Disposed;
        // The text of the last finished frame.
        public string Text = "";
        private string frame = "";

        public void Clear() { frame = ""; }
        public void Fill(Color color) { }
        public void BeginRender() { }
        public void BeginText(string font, int size) { }
        public void WriteText(string text, Color color) { frame += text; }
        public void EndText() { }
        public void EndRender() { Text = frame; }
        public void Dispose() { Disposed = true; }
    }
}
