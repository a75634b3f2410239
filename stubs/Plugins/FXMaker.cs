// Stand-in of FXMaker's NcEffect scripts NcCurveAnimation and NcDuplicator (IGSoft): effect components
// that animate or copy an effect's parts by curves. They only drive art; these keep the settings that the
// game writes (curve value scales, enabled) and animate nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NcCurveAnimation : MonoBehaviour
{
    public List<NcInfoCurve> m_CurveInfoList = new List<NcInfoCurve>();
}

[Serializable]
public class NcInfoCurve
{
    /// <summary>Scale applied to the curve's value.</summary>
    public float m_fValueScale = 1f;
}

/// <summary>Duplicates its object over time in FXMaker; here a component that can be enabled or disabled.</summary>
public class NcDuplicator : MonoBehaviour
{
}
