using UnityEngine;

/// <summary>
/// On the object named "GameManager": options, tutorial text and the end screen.
/// </summary>
public class GameManager : MonoBehaviour
{
    public float End_TotalBonusValue = 10000.0f;
    public bool m_SideControl = false;
    public static bool m_FastPlatform = true;

    public GameObject m_EndScreen = null;
    public GameObject m_EndScreenChoices = null;
    public string m_TutorialText = null;

    private LevelManager m_Level = null;

    void Start()
    {
        m_Level = GameObject.Find("LevelManager").GetComponent<LevelManager>();
    }

    public bool GetSideControl()
    {
        return m_SideControl;
    }

    public static bool IsAFastPlatform()
    {
        return m_FastPlatform;
    }

    public void ShowTutorial(int _iIndex)
    {
        m_Level.m_Tutorials[_iIndex].m_IsAlreadyShow = true;
        m_TutorialText = m_Level.m_Tutorials[_iIndex].m_Text;
    }

    public void ShowEndScreen()
    {
        m_EndScreen.active = true;
    }

    /// <summary>
    /// Called every frame once the level has scrolled to its end: the choices show.
    /// </summary>
    public void FinishBlendEndLevel()
    {
        m_EndScreenChoices.active = true;
    }
}
