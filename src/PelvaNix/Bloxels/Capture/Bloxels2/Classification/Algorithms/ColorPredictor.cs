/*
 * Defines a byte-sized algorithm choice and a predictor contract that maps numeric color values to
 * BlockColor results.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms
{
	public enum ClassificationAlgorithm : byte
	{
		SVM,
		KNearestNeighbors
	}

	public interface IPredictColor
	{
		void LoadModel<T>(T model);

		void SaveModel<T>(T model);

		BlockColor Predict(double[] colorValues);

		BlockColor[,] PredictAll(double[] colRowColorValues, int colorDimensions);
	}
}
