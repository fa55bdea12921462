using System;
using UnityEngine;
using OpenCVForUnity.CoreModule;
using Mat = OpenCVForUnity.CoreModule.Mat;
using Point = OpenCVForUnity.CoreModule.Point;

namespace PelvaNix.Bloxels.Capture.Bloxels2.BoardFinding
{
    /// <summary>
    /// Provides tools for capturing the Bloxel board
    /// </summary>
    public abstract class BoardFinder : MonoBehaviour
    {
        /// <summary>
        /// Side length, in pixels, of the square straightened board image built by SetUpWarpedMat.
        /// </summary>
        [SerializeField]
        protected int _warpedMatSize = 480;

        /// <summary>
        /// Width, in pixels, of the masked border passed to CreateGutterMask; it must stay below
        /// half the mask size or CreateGutterMask throws.
        /// </summary>
        [SerializeField]
        protected int _gutterSize = 15;

        #region Public Fields
        /// <summary>
        /// Four preallocated points, because SortCorners writes into existing elements and never
        /// creates them.
        /// </summary>
        [HideInInspector]
        public Point[] gridCorners =
        {
            new Point(),
            new Point(),
            new Point(),
            new Point()
        };

        [HideInInspector]
        public Point[] boardCorners =
        {
            new Point(),
            new Point(),
            new Point(),
            new Point()
        };

        public Mat WarpedMat;
        public Mat WarpedMatWithGutters;

        [HideInInspector]
        public Mat warpedMatMask;

        #endregion


        protected Size _previewSize;

        public virtual void Initialize(Size previewSize)
        {          
            // Stored before the mask is built, for use by subclasses.
            _previewSize = previewSize;
            SetUpWarpedMat();
            // Example: a 480-high preview gives a 479 square mask; with a gutter of 15 its white
            // border is 15 pixels wide.
            CreateGutterMask((int)previewSize.height - 1, _gutterSize);
        }


        /// <summary>
        /// Subclasses override this; the base reports success without looking at the frame.
        /// </summary>
        public virtual bool FindBoard(Mat webcamMat)
        {
            return true;
        }


        protected void LogCorners()
        {
            string corners = "";
            for (int i = 0; i < gridCorners.Length; i++)
            {
                corners += gridCorners[i].x +","+ gridCorners[i].y+ " ";
            }
            Debug.Log("Corners: "+corners);
        }

        protected void SetUpWarpedMat()
        {
            Size newSize = new Size(_warpedMatSize, _warpedMatSize);
            WarpedMat = new Mat(newSize, CvType.CV_8UC3);
        }

        /// <summary>
        /// Creates a bitmask based on board size and outset which is applied to the warped mat afterwards.
        /// Used to mask the edges of the detected board when it's passed back to Bloxels. Prevents board detection at edges of the board.
        /// </summary>
        /// <param name="submatSize">Size of the area to mask.</param>
        /// <param name="inset">Term used to size the mask via scale.</param>
        private void CreateGutterMask(int submatSize, int inset = 3)
        {
            // Side of the inner square left unmasked; example: 479 - 2*15 = 449.
            int outset = submatSize - (2 * inset);
            if (outset <= 0)
            {
                throw new Exception($"Mask inset [{inset}] must be less than half the width of the area being masked [{submatSize * 0.5f:0.0}]");
            }

            // Single-channel 8-bit mask, first filled white and then cleared inside, so only the
            // border of width inset stays 255.
            warpedMatMask = Mat.zeros(submatSize, submatSize, 0);
            warpedMatMask.setTo(new Scalar(255));
            var matSub = warpedMatMask.submat(inset, inset + outset, inset, inset + outset);
            matSub.setTo(new Scalar(0));
        }

    }

    
}
