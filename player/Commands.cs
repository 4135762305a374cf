// The player's input: one command a line (wait, tap, hold, click, trigger, key, focus, screen, quit), as
// a person's touches and button presses reach the game. After each command it prints what changed on
// the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Commands
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Runs one command line; returns false after quit.
        public static bool Run(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return true;
            List<string> before = Screen();
            switch (words[0])
            {
                case "wait":
                    EngineLoop.RunSeconds(float.Parse(words[1], Inv));
                    break;
                case "tap":
                    Touch(TouchPhase.Began);
                    Touch(TouchPhase.Ended);
                    break;
                case "hold":
                    Touch(TouchPhase.Began);
                    for (float t = 0; t < float.Parse(words[1], Inv); t += 1f / 60)
                        Touch(TouchPhase.Stationary);
                    Touch(TouchPhase.Ended);
                    break;
                case "click":
                    Click(words[1], words.Length > 2 ? words[2] : null);
                    EngineLoop.RunFrames(1);
                    break;
                case "trigger":
                    Trigger(words[1]);
                    EngineLoop.RunFrames(1);
                    break;
                case "key":
                    Input.PressKey(KeyCode.Escape);
                    EngineLoop.RunFrames(1);
                    break;
                case "focus":
                    Application.SetFocus(words[1] == "on");
                    EngineLoop.RunFrames(1);
                    break;
                case "screen":
                    foreach (string s in Screen())
                        output.WriteLine(s);
                    return true;
                case "quit":
                    Application.Quit();
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    return true;
            }
            foreach (string s in Screen().Where(s => !before.Contains(s)))
                output.WriteLine("  " + s);
            return !Application.HasQuit;
        }

        static void Touch(TouchPhase phase)
        {
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = new Vector2(540, 960) });
            EngineLoop.RunFrames(1);
        }

        // What a button's OnClick does: the public method of the scene's component of that class.
        public static object Click(string target, string arg)
        {
            string[] parts = target.Split('.');
            Type type = typeof(GameController).Assembly.GetType(parts[0]);
            UnityEngine.Object component = UnityEngine.Object.FindObjectOfType(type);
            if (component == null)
                throw new InvalidOperationException("no active " + parts[0] + " in the scene");
            MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(m => m.Name == parts[1] && m.GetParameters().Length == (arg == null ? 0 : 1));
            object[] args = arg == null ? null : new[] { Argument(method.GetParameters()[0].ParameterType, arg) };
            return method.Invoke(component, args);
        }

        static object Argument(Type type, string arg)
        {
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                GameObject go = Find(arg, null);
                return type == typeof(GameObject) ? (object)go : go.GetComponent(type);
            }
            return Convert.ChangeType(arg, type, Inv);
        }

        // The physics engine's part: the player's gun touches the named object (the nearest one of that name).
        public static void Trigger(string name)
        {
            Gun gun = GameController.instance.PlayerGun;
            GameObject other = Find(name, gun.transform.position);
            Collider collider = other.GetComponent<Collider>() ?? other.AddComponent<BoxCollider>();
            gun.gameObject.SendMessage("OnTriggerEnter", collider);
        }

        // An active object whose name starts with `name` (case aside), the nearest to `near` if given; objects
        // named exactly so (or their clones) come before others that merely start so (Coin before coinsText).
        public static GameObject Find(string name, Vector3? near)
        {
            GameObject found = UnityEngine.Object.FindObjectsOfType<Transform>()
                .Select(t => t.gameObject)
                .Where(g => g.name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(g => g.name.Equals(name, StringComparison.OrdinalIgnoreCase) || g.name.StartsWith(name + "(", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(g => near.HasValue ? (g.transform.position - near.Value).magnitude : 0f)
                .FirstOrDefault();
            if (found == null)
                throw new InvalidOperationException("no active object named " + name);
            return found;
        }

        // A UI element slid out of the canvas (a panel moved away by position) is not on the screen.
        static bool OnScreen(Component c)
        {
            Vector3 p = c.transform.position;
            return Mathf.Abs(p.x) < UnityEngine.Screen.width && Mathf.Abs(p.y) < UnityEngine.Screen.height;
        }

        // The look at the screen: the scene, its active texts, buttons and the values a player sees.
        public static List<string> Screen()
        {
            var lines = new List<string> { "scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name };
            foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
                if (t.enabled && !string.IsNullOrEmpty(t.text) && OnScreen(t))
                    lines.Add("text " + t.name + ": " + t.text);
            foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>())
                if (OnScreen(b))
                    lines.Add("button " + b.name + (b.interactable ? "" : " (disabled)"));
            DataManager dm = (DataManager)UnityEngine.Object.FindObjectOfType(typeof(DataManager));
            if (dm != null)
                lines.Add(string.Format(Inv, "coins {0}  best {1}  score {2}", dm.curCoins, dm.bestScore, dm.curScore));
            return lines;
        }
    }
}
