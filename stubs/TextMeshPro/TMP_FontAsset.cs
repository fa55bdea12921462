// Stand-in for TextMesh Pro's TMP_FontAsset: a placeholder font (no glyph art) whose character
// table holds the printable ASCII characters; HasCharacter answers from that table.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public partial class TMP_Character
    {
    }

    public partial class TMP_FontAsset : ScriptableObject
    {
        private Dictionary<uint, TMP_Character> _characterLookupTable;

        public Dictionary<uint, TMP_Character> characterLookupTable
        {
            get
            {
                if (_characterLookupTable == null)
                {
                    _characterLookupTable = new Dictionary<uint, TMP_Character>();
                    for (uint c = 32; c < 127; c++)
                        _characterLookupTable[c] = new TMP_Character();
                }
                return _characterLookupTable;
            }
        }

        public bool HasCharacter(char character) => characterLookupTable.ContainsKey(character);
    }
}
