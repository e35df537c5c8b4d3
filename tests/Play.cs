using UnityEngine;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

// The engine stand-in's time, input and scene are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start does, on a level file made for one test. Level angles as in the
/// level data: the player spawns at 140 and moves 0.6 a frame.
/// </summary>
static class Play
{
    /// <summary>Both tracks all around, less the outer pieces from _GapFrom to _GapTo; teleport exit 1 at 140.</summary>
    public static string Level(string _Pieces, int _GapFrom = 0, int _GapTo = -1)
    {
        StringBuilder Xml = new StringBuilder("<Level Size=\"550\"><Tutorial>0</Tutorial>");
        for (int a = 0; a < 360; a += 20)
        {
            if (a < _GapFrom || a > _GapTo)
                Xml.Append(Piece("Track", a, 41.25f, 20, 2));
            Xml.Append(Piece("Track", a, 27, 20, 2));
        }
        return Xml + Out(1, 140) + _Pieces + "</Level>";
    }

    public static string Piece(string _Kind, float _Angle, float _Radius, float _Along, float _Across, int _ID = 0, int _Dest = 0)
    {
        return string.Format(CultureInfo.InvariantCulture,
            "<Piece Kind=\"{0}\" Angle=\"{1}\" Radius=\"{2}\" Along=\"{3}\" Across=\"{4}\" ID=\"{5}\" IDDestination=\"{6}\" />",
            _Kind, _Angle, _Radius, _Along, _Across, _ID, _Dest);
    }

    /// <summary>A wall across the gap between the tracks.</summary>
    public static string Wall(string _Kind, float _Angle, int _ID = 0, int _Dest = 0) { return Piece(_Kind, _Angle, 34.1f, 4, 12, _ID, _Dest); }
    public static string OnOuter(string _Kind, float _Angle, int _ID = 0) { return Piece(_Kind, _Angle, 38.6f, 4, 3.5f, _ID); }
    public static string OnInner(string _Kind, float _Angle, int _ID = 0) { return Piece(_Kind, _Angle, 29.7f, 4, 3.5f, _ID); }

    public static string Out(int _ID, float _Angle)
    {
        return string.Format(CultureInfo.InvariantCulture,
            "<Piece Kind=\"TeleportOut\" ID=\"{0}\" Angle=\"{1}\" Radius=\"38.5\"><OutOffset><x>{1}</x><y>38.5</y></OutOffset></Piece>", _ID, _Angle);
    }

    public static GameScene Start(params string[] _Levels)
    {
        string Dir = Directory.CreateTempSubdirectory().FullName;
        string File = Path.Combine(Dir, "Levels.xml");
        System.IO.File.WriteAllText(File, "<LevelData><Tutorials><Tutorial Position=\"20\">Jump</Tutorial></Tutorials>"
            + string.Concat(_Levels) + "</LevelData>");
        PlayerPrefs.path = Path.Combine(Dir, "PlayerPrefs.txt");
        return new GameScene(File);
    }

    public static void Do(this GameScene _Scene, params string[] _Commands)
    {
        foreach (string Command in _Commands)
            Assert.True(_Scene.Run(Command), Command);
    }

    public static bool Active(this GameScene _Scene, string _Kind)
    {
        return GameObject.Find("LevelManager/" + _Kind) != null;
    }
}
