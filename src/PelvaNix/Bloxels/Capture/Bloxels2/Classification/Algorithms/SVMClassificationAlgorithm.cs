/*
 * Wraps an OpenCV SVM model that maps color feature vectors to BlockColor values. The constructor
 * resolves the model file under streaming assets, copying it to persistent storage first on
 * Android, and then loads it. Predict labels one feature vector, while PredictAll labels a full
 * 13x13 grid in a single model call.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.MlModule;
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Classification.Algorithms
{
    public class SVMClassificationAlgorithm : IPredictColor
    {
        private const int SQ_NUMCELLS = 13;

        private Mat values;
        private Mat results;
        public string modelFileName = "svm_data.dat";
        private string modelPath = "/SVM/Models/";
        private string streamAssetsModelPath;

        private SVM model;

        public SVMClassificationAlgorithm(string _modelFileName)
        {
            modelFileName = _modelFileName;
            streamAssetsModelPath = Application.streamingAssetsPath + modelPath + modelFileName;
            streamAssetsModelPath = GetRealPath(streamAssetsModelPath);
            try
            {

                // If loading throws, the error is only logged and model stays null.
                model = SVM.load(streamAssetsModelPath);
            }
            catch (System.Exception e)
            {
                Debug.Log("Failed trying to get SVM model from " + streamAssetsModelPath + " - " + e.ToString());
            }
        }
        public void LoadModel<T>(T model)
        {
            Debug.LogError("Not implemented");
        }

        public BlockColor Predict(double[] colorValues)
        {
            // Feature values go into a single 32-bit float row, one column per value; the
            // predicted label is cast through byte to BlockColor.
            values = new Mat(1, colorValues.Length, CvType.CV_32FC1);
            values.put(0, 0, colorValues);

            return (BlockColor)((byte)model.predict(values));
        }

        public BlockColor[,] PredictAll(double[] colRowColorValues, int colorDimensions)
        {
            // One row per cell, 169 rows of colorDimensions columns, so colRowColorValues must
            // hold 169 * colorDimensions values in row-major order.
            values = new Mat(SQ_NUMCELLS * SQ_NUMCELLS, colorDimensions, CvType.CV_32FC1);
            
            results = new Mat(SQ_NUMCELLS * SQ_NUMCELLS, 1, CvType.CV_32FC1);
            values.put(0, 0, colRowColorValues);

            BlockColor[,] colorResults = new BlockColor[SQ_NUMCELLS, SQ_NUMCELLS];

            model.predict(values, results, 2);

            // Result row k belongs to column k / 13 and row k % 13, matching the col * 13 + row
            // layout the predict-all classifier writes; for example column 2, row 5 reads result
            // row 31.
            for(int i = 0, index = 0; i < SQ_NUMCELLS; i++)
            {
                for(int j = 0; j < SQ_NUMCELLS; j++, index++)
                {
                    colorResults[j, i] = (BlockColor)((byte)results.get(j * SQ_NUMCELLS + i, 0)[0]);
                }
            }

            return colorResults;
        }

        public void SaveModel<T>(T model)
        {
            Debug.LogError("Not implemented");
        }

        public string GetRealPath(string originalPath)
        {
            string path = "";
            //In android, file io use Download cache path. To avoid .dat can't reading my write.
            if (Application.platform == RuntimePlatform.Android)
            {
                //On Android, read can only use unitywebquest

                WWW reader = new WWW(originalPath);
                // Blocks until the read finishes so the bytes can be written out synchronously.
                while (!reader.isDone) { }

                // The copy always goes to the fixed name svm_data.dat in persistent storage,
                // whatever model file name was requested.
                string cascadePath = Application.persistentDataPath + "/svm_data.dat";
                //write to Download cache path
                System.IO.File.WriteAllBytes(cascadePath, reader.bytes);
                path = cascadePath;
            }
            else
            {
                path = originalPath;
            }
            return path;
        }
    }
}
