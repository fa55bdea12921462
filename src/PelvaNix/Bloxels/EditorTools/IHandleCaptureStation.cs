/*
 * Publishes a titled two-dimensional grid of block colors either to a list of students or to a
 * class library chosen by class code.
 */
using PelvaNix.Bloxels.EduWebservice;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IHandleCaptureStation
    {
        void OnPublishAssetToStudents(List<User> students, string title, BlockColor[,] colors);
        void OnPublishAssetToClassLibrary(string classCode, string title, BlockColor[,] colors);
    }
}
