/*
 * A Graphic subclass that adds no members and keeps the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class FilterGraphic : Graphic
    {
    }
}
