using UnityEngine;

/// <summary>
/// On the main camera: plays its bonus and death clips.
/// </summary>
public class CameraFixer : MonoBehaviour
{
    public string m_BonusAnim = "CameraBonus";
    public string m_DeathAnim = "CameraDeath";

    public void PlayBonusAnim()
    {
        AnimUtil.StopAndPlay(gameObject, m_BonusAnim);
    }

    public void PlayDeathAnim()
    {
        AnimUtil.StopAndPlay(gameObject, m_DeathAnim);
    }
}
