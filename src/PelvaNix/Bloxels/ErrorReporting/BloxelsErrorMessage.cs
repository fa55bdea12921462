/*
 * Turns a camera's view into PNG text for an error report. Send returns early unless both a
 * subject and a body are set; otherwise it renders the camera once into an off-screen target and
 * stores the result as base64 in screenshotText.
 */
using System;
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.ErrorReporting
{
    /// <summary>
    /// Captures a screenshot from the camera and keeps it as base64 text.
    /// </summary>
    public class BloxelsErrorMessage : MonoBehaviour
    {
        public string errorSubject, errorText, deviceInfo, screenshotText;
        public Camera mainCamera;
        public delegate void ErrorSendCallback();
        private byte[] pngBytes;

        public BloxelsErrorMessage(Camera theCamera)
        {
            mainCamera = theCamera;
        }

        private Texture2D GetScreenshot()
        {
            // The target matches the screen size and has a 24-bit depth buffer; afterwards the
            // camera target and the active render texture are set back to null so normal rendering
            // resumes.
            RenderTexture screenshot = new RenderTexture(Screen.width, Screen.height, 24);
            mainCamera.targetTexture = screenshot;
            mainCamera.Render();

            RenderTexture.active = screenshot;

            Texture2D fileContents = new Texture2D(screenshot.width, screenshot.height, TextureFormat.RGB24, false);

            fileContents.ReadPixels(new Rect(0, 0, screenshot.width, screenshot.height), 0, 0);
            fileContents.Apply();

            mainCamera.targetTexture = null;
            RenderTexture.active = null;

            return fileContents;
        }

        public void Send(ErrorSendCallback callback)
        {
            if (errorSubject == null || errorText == null) {
                return;
            }

            Texture2D screenshot = GetScreenshot();

            byte[] png = screenshot.EncodeToPNG();
            screenshotText = Convert.ToBase64String(png);
        }
    }
}
