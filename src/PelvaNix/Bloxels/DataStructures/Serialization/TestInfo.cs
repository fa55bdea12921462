/*
 * Holds a named test's elapsed time and allocated memory, which callers set directly and read back
 * through ToString as a tab-indented, multi-line summary.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    public class TestInfo
    {
        public string name;
        public int elapsedTime;
        public int memoryAllocated;
        
        /// <summary>
        /// Only the name is set here, so both counters stay zero until a caller assigns them.
        /// </summary>
        public TestInfo(string name)
        {
            this.name = name;
        }
        
        public override string ToString()
        {
            // The ms and bytes units are labels only; the values are printed unconverted.
            return string.Format("Test Stats: \n\tName: {0}\n\tElapsed Time: {1}ms\n\tMemory Allocated: {2} bytes", this.name, this.elapsedTime, this.memoryAllocated);
        }
    }
}
