using UnityEngine;

public static class MathUtil
{
    public static float Deg2Rad(float _fDegrees)
    {
        return _fDegrees / 180.0f * Mathf.PI;
    }

    /// <summary>
    /// Turns the vector counter-clockwise by _fAngle radians.
    /// </summary>
    public static Vector2 Rotate(Vector2 _vVector, float _fAngle)
    {
        float fCos = Mathf.Cos(_fAngle);
        float fSin = Mathf.Sin(_fAngle);
        return new Vector2(_vVector.x * fCos - _vVector.y * fSin, _vVector.x * fSin + _vVector.y * fCos);
    }

    /// <summary>
    /// Signed angle in radians from _vFrom to _vTo, counter-clockwise positive.
    /// </summary>
    public static float GetAngle(Vector2 _vFrom, Vector2 _vTo)
    {
        return Mathf.Atan2(_vFrom.x * _vTo.y - _vFrom.y * _vTo.x, Vector2.Dot(_vFrom, _vTo));
    }

    /// <summary>
    /// Steps toward the target by a speed proportional to the distance, at least _fMinSpeed, and
    /// lands on the target itself once the step reaches it.
    /// </summary>
    public static float ProportionalInterpolation(float _fCurrent, float _fTarget, float _fDeltaTime, float _fSpeed, float _fMinSpeed)
    {
        float fDistance = Mathf.Abs(_fTarget - _fCurrent);
        return Step(_fCurrent, _fTarget, Mathf.Max(fDistance * _fSpeed, _fMinSpeed) * _fDeltaTime);
    }

    /// <summary>
    /// Steps toward the target at _fSpeed per second and lands on the target itself once the step
    /// reaches it.
    /// </summary>
    public static float LinearInterpolation(float _fCurrent, float _fTarget, float _fSpeed, float _fDeltaTime)
    {
        return Step(_fCurrent, _fTarget, _fSpeed * _fDeltaTime);
    }

    static float Step(float _fCurrent, float _fTarget, float _fStep)
    {
        if (Mathf.Abs(_fTarget - _fCurrent) <= _fStep)
            return _fTarget;
        return _fCurrent + (_fTarget > _fCurrent ? _fStep : -_fStep);
    }

    /// <summary>
    /// The nearest point of the polygon's outline, and its squared distance; a point inside the
    /// polygon is its own nearest point, at distance 0.
    /// </summary>
    public static Vector2 GetNearestPointFromPoly(Vector2 _vPoint, Vector2[] _vPoly, out float _fSqrDistance)
    {
        bool bInside = false;
        Vector2 vNearest = _vPoint;
        _fSqrDistance = float.MaxValue;
        for (int i = 0, j = _vPoly.Length - 1; i < _vPoly.Length; j = i++)
        {
            Vector2 vA = _vPoly[j];
            Vector2 vB = _vPoly[i];
            // Crossing count of a ray toward +x.
            if ((vA.y > _vPoint.y) != (vB.y > _vPoint.y)
                && _vPoint.x < (vB.x - vA.x) * (_vPoint.y - vA.y) / (vB.y - vA.y) + vA.x)
                bInside = !bInside;

            Vector2 vEdge = vB - vA;
            float fCoef = Mathf.Clamp01(Vector2.Dot(_vPoint - vA, vEdge) / Vector2.Dot(vEdge, vEdge));
            Vector2 vOnEdge = vA + vEdge * fCoef;
            float fSqr = Vector2.Dot(_vPoint - vOnEdge, _vPoint - vOnEdge);
            if (fSqr < _fSqrDistance)
            {
                _fSqrDistance = fSqr;
                vNearest = vOnEdge;
            }
        }
        if (bInside)
        {
            _fSqrDistance = 0;
            return _vPoint;
        }
        return vNearest;
    }
}
