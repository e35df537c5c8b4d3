// Stand-in for the Unity engine: time, input, screen and PlayerPrefs. The program that runs the
// frames sets time and input before each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime = 0.02f;
        public static float time = 0;
    }

    public enum KeyCode { Space, LeftControl }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        /// <summary>The keys pressed down in this frame.</summary>
        public static List<KeyCode> keysDown = new List<KeyCode>();
        public static Touch[] touches = new Touch[0];

        public static int touchCount { get { return touches.Length; } }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
    }

    /// <summary>Values by key; Save writes them to a file, one "key\tvalue" a line, that the next run reads.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string s_Path = "PlayerPrefs.txt";

        public static string path
        {
            get { return s_Path; }
            set { s_Path = value; s_Values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, string>();
                    if (File.Exists(s_Path))
                        foreach (string[] pair in Array.ConvertAll(File.ReadAllLines(s_Path), line => line.Split('\t')))
                            s_Values[pair[0]] = pair[1];
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key) { return HasKey(key) ? int.Parse(Values[key]) : 0; }
        public static float GetFloat(string key) { return HasKey(key) ? float.Parse(Values[key], CultureInfo.InvariantCulture) : 0; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values)
                lines.Add(pair.Key + "\t" + pair.Value);
            File.WriteAllLines(s_Path, lines);
        }
    }
}
