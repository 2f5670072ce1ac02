/*
 * Sends a byte array to the server path plus the filename with an HTTP PUT and stores the result
 * in a static status for callers to read. The status is set to succeeded first and becomes failed
 * only if a WebException is thrown, which also shows a message. The call blocks until the upload
 * ends.
 */
using UnityEngine;
using System.Net;

namespace AlriVex
{
    public class FileUploader : MonoBehaviour
    {
        public static UploadStatus uploadStatus;
        public enum UploadStatus { failed, succeeded }
        public static string uploadServer = "http://level-uploads.example/";

        public static void UploadFile(string filename, byte[] encodedBytes)
        {
            uploadStatus = UploadStatus.succeeded;

            string uploadURL = uploadServer + filename;

            try
            {
                using (WebClient webclient = new WebClient())
                {
                    webclient.UploadData(uploadURL, "PUT", encodedBytes);
                }
            }

            catch (WebException e)
            {
                uploadStatus = UploadStatus.failed;

                MessageMenu.DisplayMessage("UPLOAD FAILED with message:: " + e.Message + " :: Will try again later", 2);
            }
        }
    }
}
