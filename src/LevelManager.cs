using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// At the centre of the ring: reads the level data and builds the pieces of level CurrentLevel
/// around it. Position is the level's progress in degrees; a level point (angle, radius) stands at
/// (0, radius) turned by angle + StartAngle degrees about the centre.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public class Tutorial
    {
        [XmlAttribute("Position")] public float m_LevelPosition = 0;
        [XmlText] public string m_Text = "";
        [XmlIgnore] public bool m_IsAlreadyShow = false;
    }

    public class Level
    {
        [XmlAttribute] public float Size = 360;
        [XmlElement("Tutorial")] public List<int> Tutorials = new List<int>();
        [XmlElement("Piece")] public Environment[] Pieces = new Environment[0];
    }

    public class LevelData
    {
        public Tutorial[] Tutorials = new Tutorial[0];
        [XmlElement("Level")] public Level[] Levels = new Level[0];
    }

    public string m_DataPath = Path.Combine(AppContext.BaseDirectory, "Levels.xml");
    public float StartAngle = 45.0f;
    public int CurrentLevel = 0;
    public float Position = 0;
    public bool IsLoaded = false;

    public Level[] Levels = null;
    public Tutorial[] m_Tutorials = null;

    private List<Environment> m_Envs = new List<Environment>();
    private List<GameObject> m_Objects = new List<GameObject>();

    void Start()
    {
        using (FileStream Stream = File.OpenRead(m_DataPath))
        {
            LevelData Data = (LevelData)new XmlSerializer(typeof(LevelData)).Deserialize(Stream);
            Levels = Data.Levels;
            m_Tutorials = Data.Tutorials;
        }
        Refresh();
    }

    /// <summary>
    /// Builds the pieces of level CurrentLevel in place of the previous ones, and creates the
    /// level's missing PlayerPrefs records.
    /// </summary>
    public void Refresh()
    {
        foreach (GameObject Obj in m_Objects)
            Destroy(Obj);
        m_Envs.Clear();
        m_Objects.Clear();

        foreach (Environment Env in Levels[CurrentLevel].Pieces)
        {
            GameObject Obj = new GameObject(Env.Kind.ToString() + " " + Env.ID);
            Obj.transform.parent = transform;
            Obj.transform.position = GetLevelPoint(Env.Angle, Env.Radius);
            Obj.transform.rotation = Quaternion.LookRotation(Vector3.back, (transform.position - Obj.transform.position).normalized);

            float fHalfAlong = Env.Radius * Mathf.Sin(MathUtil.Deg2Rad(Env.Along) / 2);
            float fHalfAcross = Env.Across / 2;
            EnvInfo Info = Obj.AddComponent<EnvInfo>();
            Info.ID = Env.ID;
            Info.IDDestination = Env.IDDestination;
            Info.Poly = new Vector2[] { new Vector2(-fHalfAlong, -fHalfAcross), new Vector2(fHalfAlong, -fHalfAcross),
                new Vector2(fHalfAlong, fHalfAcross), new Vector2(-fHalfAlong, fHalfAcross) };

            if (Env.Kind == Environment.EnvKind.Collectable)
            {
                Obj.AddComponent<Bonus>();
            }
            else if (Env.Kind != Environment.EnvKind.TeleportOut)
            {
                Obj.layer = (int)Env.Kind;
                Obj.AddComponent<BoxCollider>().size = new Vector3(fHalfAlong * 2, Env.Across, 10.0f);
            }
            m_Envs.Add(Env);
            m_Objects.Add(Obj);
        }

        string LevelID = "Level " + CurrentLevel.ToString();
        if (PlayerPrefs.HasKey(LevelID + " BestScore") == false)
            PlayerPrefs.SetFloat(LevelID + " BestScore", 0);
        if (PlayerPrefs.HasKey(LevelID + " Current") == false)
            PlayerPrefs.SetInt(LevelID + " Current", 0);
        if (PlayerPrefs.HasKey(LevelID + " Max") == false)
            PlayerPrefs.SetInt(LevelID + " Max", GetCollectableCount());
        PlayerPrefs.Save();

        IsLoaded = true;
    }

    Vector3 GetLevelPoint(float _fAngle, float _fRadius)
    {
        return transform.position + (Vector3)MathUtil.Rotate(new Vector2(0.0f, _fRadius), MathUtil.Deg2Rad(_fAngle + StartAngle));
    }

    public float GetLevelSize()
    {
        return Levels[CurrentLevel].Size;
    }

    public List<int> GetLevelTutorial()
    {
        return Levels[CurrentLevel].Tutorials;
    }

    public Environment FindTeleportOut(int _iID)
    {
        return m_Envs.Find(Env => Env.Kind == Environment.EnvKind.TeleportOut && Env.ID == _iID);
    }

    /// <summary>
    /// Sets Position and shows again every hidden piece and every collectable taken.
    /// </summary>
    public void Spawn(float _fPosition)
    {
        Position = _fPosition;
        foreach (GameObject Obj in m_Objects)
            Obj.SetActiveRecursively(true);
    }

    public void HideByID(int _iID)
    {
        for (int i = 0; i < m_Envs.Count; i++)
        {
            if (m_Envs[i].ID == _iID)
                m_Objects[i].SetActiveRecursively(false);
        }
    }

    List<GameObject> GetAllVisible(Environment.EnvKind _Kind)
    {
        List<GameObject> lObjects = new List<GameObject>();
        for (int i = 0; i < m_Envs.Count; i++)
        {
            if (m_Envs[i].Kind == _Kind && m_Objects[i].active)
                lObjects.Add(m_Objects[i]);
        }
        return lObjects;
    }

    public List<GameObject> GetAllVisibleRed() { return GetAllVisible(Environment.EnvKind.Red); }
    public List<GameObject> GetAllVisibleBlue() { return GetAllVisible(Environment.EnvKind.Blue); }
    public List<GameObject> GetAllVisibleCollectable() { return GetAllVisible(Environment.EnvKind.Collectable); }

    public int GetCollectableCount()
    {
        return m_Envs.FindAll(Env => Env.Kind == Environment.EnvKind.Collectable).Count;
    }
}
