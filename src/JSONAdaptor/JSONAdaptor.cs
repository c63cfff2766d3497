/*
 * Implements the JSON formatter interface by passing encoding and decoding to SimpleJSON and
 * adding file helpers around it. Writing replaces the whole file and reports any failure as false.
 * Reading returns an empty string on any failure, and the object variants chain these helpers with
 * ToJSON and ToObject.
 */
using System;
using System.IO;

using JSONAdaptor.Interface;
using JSONAdaptor.JSONParser;


namespace JSONAdaptor
{
    public class JSONAdaptor : IJSONFormatter
    {
        public JSONAdaptor()
        {
        }

        public string ToJSON(Object obj)
        {
            return SimpleJSON.JsonEncode(obj);
        }

        public Object ToObject(string jsonString)
        {
            return SimpleJSON.JsonDecode(jsonString);
        }

        public bool WriteToFile(string filePath, string jsonString)
        {
            bool isSuccess = false;
            FileStream fileStream = null;
            try
            {
                // FileMode.Create truncates an existing file, and FileShare.Read lets other
                // readers open it while it is being written.
                fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                // leaveOpen keeps the FileStream alive after the writer is disposed, so the
                // finally block below stays its single owner and disposes it on both success and
                // failure.
                using (StreamWriter streamWriter = new StreamWriter(fileStream, leaveOpen: true))
                {
                    streamWriter.Write(jsonString);
                    streamWriter.Flush();
                }
                isSuccess = true;
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Dispose();
                }
            }
            return isSuccess;
        }

        public bool WriteToFile(string filePath, Object obj)
        {
            return WriteToFile(filePath, ToJSON(obj));
        }

        public string ReadStringFromFile(string filePath)
        {
            string jsonString = string.Empty;
            try
            {
                // FileShare.ReadWrite allows reading a file that another process still has open
                // for writing, and the StreamReader closes the stream when it is disposed. A
                // missing or unreadable file yields the empty string.
                FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    jsonString = streamReader.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }
            return jsonString;
        }

        public Object ReadObjectFromFile(string filePath)
        {
            return ToObject(ReadStringFromFile(filePath));
        }
    }
}
