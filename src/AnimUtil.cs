using UnityEngine;

public static class AnimUtil
{
    public static void StopAndPlay(GameObject _Object, string _Clip)
    {
        _Object.animation.Stop();
        _Object.animation.Play(_Clip);
    }
}
