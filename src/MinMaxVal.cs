/*
 * Holds a pair of values of any type. When both are boxed ints it also keeps them as ObscuredInt
 * so it can interpolate between them as a level grows. Min and Max read 0 for any non-int value.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

public struct MinMaxVal
{
    private ObscuredInt _iMin, _iMax;
    private object _Min, _Max;

    public MinMaxVal(object a, object b)
    {
        _Min = a;
        _Max = b;

        // Only an exact boxed int passes this check, so a boxed long, float or short gives 0. Both
        // arguments must be non-null, or GetType throws.
        _iMin = a.GetType() == typeof(int) ? (int)a : 0;
        _iMax = b.GetType() == typeof(int) ? (int)b : 0;
    }

    public int Min
    {
        get
        {
            return _iMin;
        }
    }

    public int Max
    {
        get
        {
            return _iMax;
        }
    }

    public object MinVal
    {
        get
        {
            return _Min;
        }
    }

    public object MaxVal
    {
        get
        {
            return _Max;
        }
    }

    public Type GetValueType()
    {
        return _Min.GetType();
    }

    /// <summary>
    /// The interpolation is linear and unclamped, and uses only the int copies. For example, Min
    /// 10, Max 20 and growth 0.5 gives 10 + 10 × 0.5 = 15.
    /// </summary>
    public float GetInterpolatedParamsValue(float levelGrowth)
    {
        int fMin = Min;
        int fMax = Max;

        return fMin + ((fMax - fMin) * levelGrowth);
    }
}
