// Stands in for the ProCamera2D plug-in's MinMaxSlider inspector attribute: keeps its limits, draws nothing.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public readonly float Min;
        public readonly float Max;

        public MinMaxSliderAttribute(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
