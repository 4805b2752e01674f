/*
 * Uploads one local file for a product as a multipart POST, with the product id and file content
 * type in the query string. The constructor reads the whole file into memory and builds two form
 * sections: the bytes under "file" and the bare filename under "filename". On success the reply's
 * data.file supplies FileGuid and FileId for later calls.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    [System.Serializable]
    class CALRINOR_UploadFileResponse : CALRINORResultMessageBase
    {
        public CALRINOR_UploadFileResponseData data;
    }

    [System.Serializable]
    class CALRINOR_UploadFileResponseData
    {
        public CALRINOR_UploadFileResponseDataFile file;
    }

    [System.Serializable]
    class CALRINOR_UploadFileResponseDataFile
    {
        public int id;
        public string guid;
    }



    public class CALRINORUploadFileProcess : CALRINORWebRequest
    {
        public static readonly string BASE_URL = CALRINORCommunicationSettings.CreateUri("micro_file/file/upload-single");

        private string m_FileGuid;
        private int m_FileId;

        static string GenerateUri(int productId, int fileType)
        {
            // For product 7 and type 2 this gives base +
            // "?path=product&fileContentType=2&entityName=Product&entityId=7".
            return $"{BASE_URL}?path=product&fileContentType={fileType}&entityName=Product&entityId={productId}";
        }

        public string FileGuid
        {
            get => m_FileGuid;
        }

        public int FileId
        {
            get => m_FileId;
        }

        public CALRINORUploadFileProcess(string path, int productId, int fileType) : base("UploadFile", GenerateUri(productId, fileType))
        {
            // A missing file is only logged. The constructor returns before the method, Accept
            // header and multipart body are set.
            if (!File.Exists(path))
            {
                Debug.LogError("Couldn't find file with path: " + path);
                return;
            }

            m_Method = MethodTypes.Post;
            m_Headers.Add("Accept", "application/json, text/plain, */*");

            byte[] fileBytes = File.ReadAllBytes(path);
            // Only the name part of the path is sent, so directories never reach the server.
            string localFilename = Path.GetFileName(path);

            m_Multipart = new List<IMultipartFormSection> {
                    new MultipartFormFileSection("file", fileBytes, localFilename, "multipart/form-data"),
                    new MultipartFormDataSection("filename", localFilename),
                };
        }

        protected override void OnSuccess(string requestResult)
        {
            m_Result = requestResult;
            CALRINOR_UploadFileResponse response = JsonConvert.DeserializeObject<CALRINOR_UploadFileResponse>(m_Result);
            // data and data.file are read without null checks, so the reply must contain both.
            m_FileGuid = response.data.file.guid;
            m_FileId = response.data.file.id;

        }

        protected override void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            base.OnError(errorResult, errorMessage);
            Debug.LogError("Failed to upload file: " + errorMessage);
        }

    }
}
