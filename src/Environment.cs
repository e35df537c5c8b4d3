using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// A level piece as the level data holds it. Angle is in degrees, Radius, Across and OutOffset.y in
/// units, Along in degrees of the ring. Kind's value is the layer that the piece's collider takes.
/// </summary>
public class Environment
{
    public enum EnvKind
    {
        Track = 0, Red = 11, Blue = 12, KillZone = 13, BouncePad = 14, EndLevel = 15, Teleport = 16,
        Reverser = 18, ReverserBounce = 19, ReverserOnce = 20, ReverserBounceOnce = 21,
        Collectable = 30, TeleportOut = 31
    }

    [XmlAttribute] public EnvKind Kind = EnvKind.Track;
    [XmlAttribute] public int ID = 0;
    [XmlAttribute] public int IDDestination = 0;
    [XmlAttribute] public float Angle = 0;
    [XmlAttribute] public float Radius = 0;
    [XmlAttribute] public float Along = 1;
    [XmlAttribute] public float Across = 1;
    public Vector2 OutOffset;
}
