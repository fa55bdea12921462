// Stand-in for RotaryHeart's SerializableDictionary package (namespace
// RotaryHeart.Lib.SerializableDictionary): in the editor it lets a dictionary be filled in the
// Inspector; here it is a plain Dictionary.
using System;
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
    [Serializable]
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
