using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.XphotoModule;
using PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms
{
    /// <summary>
    /// This script demonstrates how to perform color and white-balance correction of your physical board. It is currently implemented as an approach separate to the 
    /// training data approach used in the application's block classification algorihtm.
    /// </summary>
	public static class ColorCorrection
    {
    	//Public Properties

    	// ColorMixRatio between 0.0 and 1.0 is just a mixing applied to the image which addresses the additional heat or cool. 
    	public static int Temperature = 4000;
		public static float ColorMixRatio = 0.5f;
		
        private static int _channels = 4;
		private static Mat _ImgLab;
		private static Mat _ImgColorCorrection;
        private static int _scaledTemperature = 0;

        /// <summary>
        /// Balances the white within an image using OpenCV's built in AutoWhiteBalance method seen here
        /// https://docs.opencv.org/4.x/db/db6/classcv_1_1xphoto_1_1SimpleWB.html#a16218eca1df9121bf03bb1615823e3fe
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="outMat"></param>
        public static void BalanceWhite(Mat mat, Mat outMat)
        {
            SimpleWB wb = Xphoto.createSimpleWB();
            wb.balanceWhite(mat, outMat);
        }

        /// <summary>
        /// Balances the white within an image using OpenCV's built in AutoWhiteBalance method seen here
        /// https://docs.opencv.org/4.x/db/db6/classcv_1_1xphoto_1_1SimpleWB.html#a16218eca1df9121bf03bb1615823e3fe
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="outMat"></param>
        /// <param name="p"> Input image percentile for highlight thrEshold calculation </param>
        public static void BalanceWhite(Mat mat, Mat outMat, float p)
        {
            SimpleWB wb = Xphoto.createSimpleWB();
            wb.setP(p);
            wb.balanceWhite(mat, outMat);
        }

        /// <summary>
        /// Calculates a color balance score in a LAB colorspace by masking a Mat object within a region predetermined by the user and taking the average value
        /// Idea is to maintain a difference in LAB values that accurately represent a certain color, with regardless of lighting conditions at a given time.
        /// </summary>
        /// <param name="img"> The Mat object, the color space is assumed to be LAB </param>
        /// <param name="mask"> The mask to use to average the color, in the case of BBC2, it is a prefixed ROI. If not yet masked, it should also incorporate the threshold
        /// values used to discard potentially inaccurate values to balance color with. </param>
        /// <returns></returns>
        public static double[] CalculateLabColorBalanceSingleValue(Mat img, Mat mask)
        {
            double[] balance = new double[_channels];

            AvgColorFromMat(img, mask, balance);

            //Pack the A and B channels into a single value scaled between 0 and 1
            float scaledBalance = Mathf.Clamp((float)ArrayToInt(balance, 1, -1) / Mathf.Pow(2, 16), 0f, 1f);

            double[] singleValueBalance = new double[] { scaledBalance };

            return singleValueBalance;
        }

        // Converts a double array to an int 
        public static uint ArrayToInt(double[] arr, int startIndex = 0, int endIndexOffset = 0)
        {
            var arrayLength = arr.Length;
            // The end is clamped to the array length. An offset of -1 drops the last channel.
            var endIndex = Mathf.Clamp(arrayLength + endIndexOffset, 0, arrayLength);
            byte[] intBytes = new byte[4];

            for (int i = startIndex; i < endIndex; i++)
            {
                // The cast to byte truncates fractions. Only up to four values fit in intBytes.
                intBytes[i - startIndex] = (byte)arr[i];
            }

            // Reversing on big-endian hosts keeps the byte order the same as on little-endian
            // ones.
            if (!System.BitConverter.IsLittleEndian)
            {
                System.Array.Reverse(intBytes);
            }

            return System.BitConverter.ToUInt32(intBytes, 0);
        }

        /// <summary>
        /// Calculates a color balance score in a LAB colorspace by masking a Mat object within a predetermined region by the user and taking the average value
        /// Idea is to maintain a difference in LAB values that accurately represent a certain color, with regardless of lighting conditions at a given time.
        /// </summary>
        /// <param name="img"> The Mat object, the color space is assumed to be LAB </param>
        /// <param name="mask"> The mask to use to average the color, properly masking should lead to more accurate results, this includes thresholds </param>
        /// <returns></returns>
        public static double[] CalculateColorBalanceMultiValue(Mat img, Mat mask)
        {
            double[] _balance = new double[_channels];
            double[] balance = new double[_channels - 2];

            AvgColorFromMat(img, mask, _balance);

            //Only the A and B channels are kept, scaled between 0 and 1
            for (int i = 1; i < _channels - 1; i++)
            {
                // Only channels 1 and 2 (A and B) are kept, each scaled from the range 0 to 255
                // into 0 to 1.
                balance[i - 1] = Mathf.Clamp((float)_balance[i] / 255, 0f, 1f);
            }

            return balance;
        }


        private static void AvgColorFromMat(Mat img, Mat mask, double[] result)
        {
            // Convert img to LAB color space and utilize mask to get averages.
            _ImgLab?.Dispose();
            _ImgLab = new Mat(img.size(), img.type());

            Imgproc.cvtColor(img, _ImgLab, Imgproc.COLOR_RGB2Lab);

            Core.meanNonAlloc(_ImgLab, mask, result);
        }
        
		public static void AdjustImageColorBalance(Mat img)
        {

			ColorMixRatio = Mathf.Clamp(ColorMixRatio, 0f, 1f);
			
			// One byte per channel value. This assumes an 8-bit Mat.
			int sizeMatImg = (int)img.total() * img.channels();

            byte[] arrRGB = new byte[sizeMatImg];

            img.get(0, 0, arrRGB); //original img

            float currentTempMix = 0;

            byte redPlane = 0;
            byte greenPlane = 0;
            byte bluePlane = 0;

			// Need to convert temperatures KELVIN to RGB and check for bounds

			_scaledTemperature = Temperature / 100;

			//Calculate Red
			redPlane  = CalcRed(_scaledTemperature);

			//Calculate Green
			greenPlane  = CalcGreen(_scaledTemperature);
			
			//Calculate Blue
			bluePlane  = CalcBlue(_scaledTemperature);

			//Apply Mix to each pixel

			for (int i = 0; i < sizeMatImg; i++)
            {
				int index = i % img.channels() + 1;
				
				//decide currentMixToRGB, apply mix and then update arrRGB
                if (index % 3 == 0)
                {
                    currentTempMix = bluePlane;
                }
                else if (index % 2 == 0)
                {
                    currentTempMix = greenPlane;
                }
                else
                {
                    currentTempMix = redPlane;
                }

				// This is a linear blend. With a ratio of 0.5, a value of 100 mixed with 255 gives
				// 177.
				arrRGB[i] =  (byte) ((1 - ColorMixRatio) * arrRGB[i] + ColorMixRatio * currentTempMix);
            }

			//apply temp
			img.put(0,0, arrRGB);
		}


		 /// <summary>
        /// Calculates the Red plane
        /// </summary>
        /// <param name="tempKelvin">temperature in Kelvin</param>
        /// <returns></returns>
		private static byte CalcRed(int tempKelvin)
		{

			float calculatedRedPlane = 0f;
			
			// Up to 6600 K red saturates at 255. Above that it falls off as a power curve.
			if(tempKelvin <= 66 ){
               calculatedRedPlane = 255;
            }else{ 
				calculatedRedPlane = tempKelvin - 60;
                calculatedRedPlane = 329.69873f * Mathf.Pow(calculatedRedPlane, -0.1332047592142f);
				
                if (calculatedRedPlane < 0f)
                    calculatedRedPlane = 0f;
                if (calculatedRedPlane > 255f)
                    calculatedRedPlane = 255f;
            }


            return (byte)calculatedRedPlane;
		}

		/// <summary>
        /// Calculates the Green plane
        /// </summary>
        /// <param name="tempKelvin">temperature in Kelvin</param>
        /// <returns></returns>
		private static byte CalcGreen(int tempKelvin)
		{

			float calculatedGreenPlane = 0f;

			if(tempKelvin <= 66 )
            {
                calculatedGreenPlane = tempKelvin;
				// This is a log curve below 6600 K. The result is clamped to 0 to 255 below.
				calculatedGreenPlane = 99.4708f * Mathf.Log(calculatedGreenPlane) - 161.11957f;
			
            }else
            {                    
                calculatedGreenPlane = tempKelvin - 60;
				calculatedGreenPlane = 288.12216f * Mathf.Pow(calculatedGreenPlane, -0.075514846f);

            }

			if (calculatedGreenPlane < 0f)
				calculatedGreenPlane = 0f;
			if (calculatedGreenPlane > 255f)
				calculatedGreenPlane = 255f;			

            return (byte)calculatedGreenPlane;
		}

		/// <summary>
        /// Calculates the Blue plane
        /// </summary>
        /// <param name="tempKelvin">temperature in Kelvin</param>
        /// <returns></returns>
		private static byte CalcBlue(int tempKelvin)
		{

			float calculatedBluePlane = 0f;

			// Blue saturates at 6600 K and above, and is 0 at 1900 K and below.
			if (tempKelvin >= 66)
            {
                calculatedBluePlane = 255f;
            }
            else
            {

                if (tempKelvin <= 19)
                {
                    calculatedBluePlane = 0f;
                }
                else
                {
                    calculatedBluePlane = tempKelvin - 10;
					calculatedBluePlane = 138.51773f * Mathf.Log(calculatedBluePlane) - 305.0448f;
					
					if (calculatedBluePlane < 0f)
					{
						calculatedBluePlane = 0f;
					}					
					
					if (calculatedBluePlane > 255f)
					{
						calculatedBluePlane = 255f;
					}	
					
                }
            }

            return (byte)calculatedBluePlane;
		}
    }
}
