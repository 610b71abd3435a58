// Stand-in for the Unity engine's runtime: components, coroutines, the player's messages and frames, the log,
// Application and SystemInfo. It draws nothing; Player is the engine's own side, which the example and tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RPCAttribute : Attribute
    {
    }

    public class MonoBehaviour
    {
        public MonoBehaviour()
        {
            Player.components.Add(this);
        }

        // Runs the routine up to its first yield, then once a frame; a yielded WWW holds it until the download is done.
        public void StartCoroutine(IEnumerator routine)
        {
            if (Player.Resume(routine))
            {
                Player.coroutines.Add(routine);
            }
        }
    }

    public static class Player
    {
        internal static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public static bool quitting { get; internal set; }

        // Unloads every component and coroutine, as loading an empty scene does.
        public static void Reset()
        {
            components.Clear();
            coroutines.Clear();
            quitting = false;
        }

        // Calls the named method on each component that has one, in the order they were made; a method that returns
        // IEnumerator (a Start, say) runs as a coroutine.
        public static void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    IEnumerator routine = method.Invoke(component, null) as IEnumerator;
                    if (routine != null)
                    {
                        component.StartCoroutine(routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
            }
        }

        // Steps the coroutines, then calls OnGUI with this frame's input: a click on control number `control`, or
        // with `text` the text typed into that field or the value set on that slider. As the engine repaints after an
        // input event, OnGUI then runs once more with no input. Returns the controls of the frame's last pass.
        public static List<GUIControl> RunFrame(int control = -1, string text = null)
        {
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                WWW www = routine.Current as WWW;
                if ((www == null || www.isDone) && !Resume(routine))
                {
                    coroutines.Remove(routine);
                }
            }
            GUI.BeginFrame(control, text);
            SendMessage("OnGUI");
            if (control >= 0)
            {
                GUI.BeginFrame(-1, null);
                SendMessage("OnGUI");
            }
            return GUI.controls;
        }

        internal static bool Resume(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        // There is no browser: the URL is printed.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Player.quitting = true;
        }
    }

    public static class SystemInfo
    {
        // Derived from the machine: its machine-id where the system keeps one, else its name.
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }
    }
}
