/*
 * Holds a Base64-encoded byte block, an index array and an integer key, and Data hands all three
 * to a shared static helper and returns its result. The block is decoded from Base64 once, while
 * the class's static fields are initialized, so a malformed string would throw on first use of the
 * type.
 */
using System;

namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        /// <summary>
        /// Decoded once during static initialization, so every call to Data passes this same array
        /// instance instead of decoding the string again.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("SUMHREhJQ05TTkhJVAdIQQdSVEJu/1G4FDNChlCz7golJCYnJoSlJiEXKCEkcjo0JibYIyIXJCYm2Bc6rD6u+d5sS9IgjAUXJc8/Gd93LvQRvmsKX5DKq7z71FC81VH1UBdo5pIditMoKSe1LJYGMQlT8hsq/EUxLwwhJiIiICUmMTlPU1NXVB0ICFA4oqSiPL4aYBDVjrxnqQvzlrc1/xIVFhMXFBF9MCoUEhcVFx4VFhMXpSYnIS4NoW+h0ERDIiYXptUXDSE4tvw5YHfMIsp5XqMKzBGFcGtyy0tCB25JRAkWARcDISRyIyw0OmZXmdNUvMn1QyjsXmgT/4UZ3l/YTO+oVKZH4Tx8Lgi1ld9jb9dHH7ky0n6AIi5bMGdxNjlT9JCsBBxghPJIISRyOikjMSMzDPdOYLNRLtnTTKp1QktORklEQgdISQdTT05UB0RCVU5BTkRGU05ISQdmUlNPSFVOU14WIMtaHqSsdAf0H+OWmL1oLUzYDNsDxcz2kFf4KGLGAO3WSl/KwJIwMAdkZhelJgUXKiEuDaFvodAqJiYmGgFAB60UTdAqpej5zIQI3nRNfENeB0ZUVFJKQlQHRkREQldTRklEQgdGSUMHREJVU05BTkRGU05ISQdXRUtCB1RTRklDRlVDB1NCVUpUB0ZVRkRTTkRCB1RTRlNCSkJJU1QJF5A8mrRlAzUN4Cg6kWq7eUTvbKcwV0tCB2RCVVNOQU5ERlNOSEkHZlJTTkFOREZTQgdFXgdGSV4HV0ZVU5YXf8t9IxWrT5SoOvlCVNhAeUKbFzYhJHIjLTQtZldXS0IHbklECRbnRBRQ0B0gC3HM/SgGKf2dVD5okgdIQQdTT0IHU09CSQdGV1dLTkRGWGaPv9727UG7A0w294ScwzwN5DhdF6UmURcpISRyOigmJtgjIyQlJo/7WQUS7QLy/ijxTPOFAwQ20IaL/hFY5qBy/oC+nhVl3P/yVrlZhnVQUAlGV1dLQglESEoIRldXS0JERgEXAyEkciMsNDpmV1dLQgdkQlVTjIRWtWB0cuaICGaU39zEV+rBhGsouhrUDG4PPe/Z6ZKeKf55O/HsGkMSBDJsMn46lLPQ0bu56Hed5n93MRczISRyIyQ0KmZXV0tCB3VISFOnMwz3TmCzUS7Z00yqCWeB0GBqWO4+VdJ6KfJYeLzVAiSdcqhqeirWF6UjnBelJISHJCUmJSUmJRcqIS4veRelJjYhJHI6ByOlJi8XpSYjFwgXpuQhLwwhJiIiICUlF6aRPaaUFBF9F0UWLBcuISRyIyE0JXJ0FjQLB0RCVVNOQU5ERlNCB1dIS05EXiMhNCVydBY0FzYhJHIjLTQtZldXCWeB0GBqWC95FzghJHI6BCM/FzENoW+h0ComJiIiJxdFFiwXLiEkcldLQgd1SEhTB2RmFzkwKhcRFxMVU09IVU5TXhYxFzMhJHIjJDQqZldiWThrTHexZq7jU0UsN6RmoBStpiInJKUmKCcXpSYtJaUmJifDto4uQKgvkwfQ7IsLB0hXkRgmF6uQZOiyuV0rg2CsfPMxEBTs4yhq6TNO9iohLg2hb6HQKiYmIiInJKUmJid7d42t8v3D2/cuIBCXUlIG");
        /// <summary>
        /// Each of the 61 entries lies between its own position and 60, the last position.
        /// </summary>
        private static int[] order = new int[] { 43,27,29,16,48,23,35,49,49,34,15,16,50,55,52,30,38,38,51,53,55,56,40,45,42,46,59,48,39,59,34,57,41,38,39,54,58,58,39,42,40,55,50,55,53,55,50,58,49,53,59,57,53,54,55,59,59,59,59,59,60 };
        private static int key = 39;

        /// <summary>
        /// This is readonly and set to true here, so Data reaches its null return only if this
        /// initializer is changed to false.
        /// </summary>
        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            // The result depends only on the three static fields, so every call works from the
            // same inputs.
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
