/*
 * Checks the parts that whole runs rest on, each on its own: MathUtil's two interpolations, the
 * nearest point of a polygon, and StateMachineBehaviour's deferred switching of states. Machine
 * runs one FixedUpdate then one Update per Frame call, so a test can step it and read the order of
 * the logged calls.
 */
using UnityEngine;
using System.Collections.Generic;
using Xunit;

/// <summary>The rules that the jobs rest on: interpolations, the polygon test, state switches.</summary>
public class RuleTests
{
    class Machine : StateMachineBehaviour
    {
        public void Frame() { FixedUpdate(); Update(); }
    }

    [Fact]
    public void InterpolationsStepTowardTheTargetAndLandOnIt()
    {
        Assert.Equal(5.0f, MathUtil.ProportionalInterpolation(10, 0, 0.1f, 1, 50), 4);
        Assert.Equal(3.0f, MathUtil.ProportionalInterpolation(1, 5, 0.5f, 1, 0), 4);
        Assert.Equal(0.0f, MathUtil.ProportionalInterpolation(0.5f, 0, 0.1f, 1, 20));
        Assert.Equal(2.0f, MathUtil.LinearInterpolation(0, 10, 4, 0.5f), 4);
        // The step here is 4 × 0.5 = 2, as the line above shows from 0. From 9 that step would
        // reach 11, so the result stops on the target, 10.
        Assert.Equal(10.0f, MathUtil.LinearInterpolation(9, 10, 4, 0.5f));
    }

    [Fact]
    public void NearestPointOfPolygonIsItselfInsideAndOnTheOutlineOutside()
    {
        Vector2[] Square = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
        float fSqr;
        MathUtil.GetNearestPointFromPoly(new Vector2(0.5f, 0.2f), Square, out fSqr);
        Assert.Equal(0.0f, fSqr);
        Vector2 vNearest = MathUtil.GetNearestPointFromPoly(new Vector2(3, 0.5f), Square, out fSqr);
        // The nearest point of the square to (3, 0.5) is (1, 0.5), so the squared distance is 2² =
        // 4.
        Assert.Equal(4.0f, fSqr, 4);
        Assert.Equal(0.5f, vNearest.y, 4);
        MathUtil.GetNearestPointFromPoly(new Vector2(2, -2), Square, out fSqr);
        // Here the nearest point is the corner (1, -1), giving 1 + 1 = 2.
        Assert.Equal(2.0f, fSqr, 4);
    }

    [Fact]
    public void StateSwitchIsAppliedAtTheNextUpdateExitThenEnter()
    {
        List<string> Log = new List<string>();
        Machine M = new GameObject("Machine").AddComponent<Machine>();
        State A = null;
        State B = new State(() => Log.Add("update B"), s => Log.Add("enter B from " + (s == A)), s => Log.Add("exit B to " + (s == null)));
        A = new State(() => Log.Add("update A"), null, s => Log.Add("exit A to " + (s == B)));
        State Physic = new State(() => Log.Add("physic"), null, null);

        M.SetNextState(A);
        Assert.Null(M.GetCurrentState());
        M.Frame();
        M.SetNextState(B);
        M.SetNextPhysicState(Physic);
        Assert.Same(A, M.GetCurrentState());
        M.Frame();
        M.SetNextState(null);
        M.Frame();
        Assert.Null(M.GetCurrentState());
        // Frame 1: there is no physic state yet, and Update enters A, which has no enter, then
        // updates it. Frame 2: physic runs first, then A exits to B, B enters from A and B
        // updates. Frame 3: physic runs again, B exits to null, and no update follows.
        Assert.Equal(new[] { "update A", "physic", "exit A to True", "enter B from True", "update B", "physic", "exit B to True" }, Log);
    }
}
