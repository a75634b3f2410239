// Stand-in of CodeStage Anti-Cheat Toolkit's ObscuredInt and ObscuredFloat: the real types hide the value
// from memory scanners; these simply keep it, with the implicit
// conversions to and from int/float that the battle code uses (operators and casts go through them).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        int value;

        ObscuredInt(int v)
        {
            value = v;
        }

        public static implicit operator ObscuredInt(int v) { return new ObscuredInt(v); }
        public static implicit operator int(ObscuredInt v) { return v.value; }

        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        float value;

        ObscuredFloat(float v)
        {
            value = v;
        }

        public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat(v); }
        public static implicit operator float(ObscuredFloat v) { return v.value; }

        public override string ToString() { return value.ToString(); }
    }
}
