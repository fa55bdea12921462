using System;

namespace Unity.IL2CPP.CompilerServices
{
    /// <summary>
    /// Tells the IL2CPP compiler to turn one of its runtime checks on or off for the marked
    /// member. Outside IL2CPP it only records the choice; the checks of the .NET runtime stay on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public class Il2CppSetOptionAttribute : Attribute
    {
        public Option Option { get; private set; }
        public object Value { get; private set; }

        public Il2CppSetOptionAttribute(Option option, object value)
        {
            Option = option;
            Value = value;
        }
    }
}
