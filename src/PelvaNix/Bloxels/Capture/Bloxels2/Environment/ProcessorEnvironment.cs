/*
 * Holds process-wide static settings and state for board detection: a camera flip flag, the
 * detection mode, the current game board, an HSV mat, and three lists of four points for the grid,
 * padded grid and board corners.
 */
using System;
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;
using PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding;
using UnityEngine;


namespace PelvaNix.Bloxels.Capture.Bloxels2.Environment
{
    public class ProcessorEnvironment
    {
        public enum Type
        {
            Grid,
            Edge
        }

        public static bool FlipCamera = false;
        public static Type DetectionType = Type.Grid;
        public static GameBoard GameBoard;
        public static Mat HsvMat;
        /// <summary>
        /// Each corner list starts with four default points, so indices 0 to 3 can be assigned
        /// directly without adding.
        /// </summary>
        public static List<Point> GridCorners = new List<Point>()
        {
            new Point(),
            new Point(),
            new Point(),
            new Point(),
        };

        public static List<Point> GridCornersWithPad = new List<Point>()
        {
            new Point(),
            new Point(),
            new Point(),
            new Point(),
        };

        public static List<Point> BoardCorners = new List<Point>()
        {
            new Point(),
            new Point(),
            new Point(),
            new Point(),
        };
    }
}
