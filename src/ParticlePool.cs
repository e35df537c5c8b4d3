using UnityEngine;
using System;

/// <summary>
/// A ring of m_Count FX objects, each with a ParticleEmitter; Spawn takes the next one in turn.
/// </summary>
[Serializable]
public class ParticlePool
{
    public int m_Count = 4;

    private GameObject[] m_FX = null;
    private int m_Next = 0;

    public void Init()
    {
        m_FX = new GameObject[m_Count];
        for (int i = 0; i < m_Count; i++)
        {
            m_FX[i] = new GameObject("FX");
            m_FX[i].AddComponent<ParticleEmitter>();
            m_FX[i].active = false;
        }
    }

    public void Spawn(Vector3 _vPosition, string _Name)
    {
        GameObject FX = m_FX[m_Next];
        m_Next = (m_Next + 1) % m_FX.Length;

        FX.name = _Name;
        FX.transform.position = _vPosition;
        FX.SetActiveRecursively(true);
        FX.particleEmitter.emit = true;
    }

    public void Reset()
    {
        foreach (GameObject FX in m_FX)
        {
            FX.particleEmitter.emit = false;
            FX.SetActiveRecursively(false);
        }
    }
}
