// Stand-in for the CitizenFX server runtime (not the real one): a script's base class, its client events and the
// game server's part of delivering a client's event to the [EventHandler] methods of every created script.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        protected BaseScript()
        {
            lock (GameServer.Scripts)
                GameServer.Scripts.Add(this);
        }

        /// <summary>
        /// This stub uses Task.Delay, so code after an awaited Delay may resume on a thread-pool
        /// thread. In CitizenFX it resumes on the script's own scheduler.
        /// </summary>
        public static Task Delay(int msecs)
        {
            return Task.Delay(msecs);
        }

        /// <summary>
        /// This stub prints the event, the player and the JSON arguments to standard output.
        /// CitizenFX sends the event over the network to that player's client.
        /// </summary>
        public static void TriggerClientEvent(Player player, string eventName, params object[] args)
        {
            Console.WriteLine(eventName + " -> " + player + " " + JsonConvert.SerializeObject(args));
        }

        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            Console.WriteLine(eventName + " -> all players " + JsonConvert.SerializeObject(args));
        }
    }

    public static class GameServer
    {
        public static readonly List<BaseScript> Scripts = new List<BaseScript>();

        // hands a client's event to every registered handler of that name
        public static void Deliver(Player source, string eventName, params object[] args)
        {
            BaseScript[] scripts;
            lock (Scripts)
                scripts = Scripts.ToArray();

            foreach (BaseScript script in scripts)
                foreach (MethodInfo method in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.GetCustomAttributes<EventHandlerAttribute>().Any(a => a.Name == eventName))
                        method.Invoke(script, Bind(method.GetParameters(), source, args));
        }

        static object[] Bind(ParameterInfo[] parameters, Player source, object[] args)
        {
            object[] values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo parameter = parameters[i];
                if (parameter.IsDefined(typeof(FromSourceAttribute)))
                    values[i] = source;
                else if (next < args.Length)
                    values[i] = Convert(args[next++], parameter.ParameterType);
                else
                    values[i] = parameter.DefaultValue;
            }
            return values;
        }

        static object Convert(object arg, Type type)
        {
            if (arg is JToken token)
                return token.ToObject(type);
            if (arg == null || type.IsInstanceOfType(arg))
                return arg;
            return System.Convert.ChangeType(arg, type);
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute
    {
    }
}
