/*
 * Static helpers shared across the program. They encrypt and decrypt strings with DES into Base64,
 * check whether the installed UI culture is US English, copy a folder tree recursively, and send
 * form posts and multipart file uploads over HttpWebRequest. Failures in the file and network
 * helpers are caught and turned into console output or an empty result, so callers get no
 * exceptions from them.
 */
namespace IxneRix
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.IO;
    using System.Net;

    class CommonFunctions
    {
        /// <summary>
        /// Key string meant for Encrypt and Decrypt. Its ASCII bytes become both the DES key and
        /// the IV.
        /// </summary>
        public const string ENCRYPT_KEY = "CHANGEME";

        /// <summary>
        /// Encrypt data using DES
        /// </summary>
        /// <param name="pToEncrypt"> data waiting to encrypt</param>
        /// <param name="sKey">key</param>
        /// <returns></returns>
        public static string Encrypt(string pToEncrypt, string sKey)
        {
            // Null or empty input returns "" without touching DES. Any other text is UTF-8
            // encoded, encrypted, and returned as Base64.
            if (pToEncrypt != null && pToEncrypt != "")
            {
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    //把字符串转换成字节数组
                    byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);
                    // DES takes a 64-bit key, so sKey must encode to exactly 8 ASCII bytes. The
                    // same bytes are reused as the IV, so equal plaintexts under one key always
                    // give equal output.
                    des.Key = Encoding.ASCII.GetBytes(sKey);
                    des.IV = Encoding.ASCII.GetBytes(sKey);
                    MemoryStream ms = new MemoryStream();
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // Flushing the final block writes the padded last block. Without it, ms
                        // would miss the tail of the ciphertext.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    return str;
                } 
            }
            return "";
        }

        /// <summary>
        /// Decrypt data using DES
        /// </summary>
        /// <param name="pToDecrypt">data waitering to decrypt</param>
        /// <param name="sKey">key</param>
        /// <returns></returns>
        public static string Decrypt(string pToDecrypt, string sKey)
        {
            // Mirror of Encrypt. Base64 is decoded, DES-decrypted with the same key and IV bytes,
            // and read back as UTF-8.
            if (pToDecrypt == null || pToDecrypt == "")
            {
                return "";
            }
            try
            {
                byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    des.Key = Encoding.ASCII.GetBytes(sKey);
                    des.IV = Encoding.ASCII.GetBytes(sKey);
                    MemoryStream ms = new MemoryStream();
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Encoding.UTF8.GetString(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
            catch (Exception)
            {
                // Input that is not valid Base64, or that fails to decrypt under this key, is
                // returned unchanged instead of raising an error.
                return pToDecrypt;                
            }
            
        }

        /// <summary>
        /// jude whether the system is used in UI
        /// </summary>
        /// <returns></returns>
        public static bool ISEnEdition()
        {
            // Reads the culture the operating system was installed with, not the current thread
            // culture.
            string locationName = System.Globalization.CultureInfo.InstalledUICulture.Name;
            // Only an exact "en-US" match, in any letter case, gives true. "en-GB" or "en" give
            // false.
            if (locationName.Equals("en-US", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;                
            }
            return false;            
        }

        /// <summary>
        /// copy folder
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public static void CopyFolder(string from, string to)
        {
            // Each recursive call has its own try block. An error inside one subfolder ends only
            // that subfolder's copy, and its parent carries on with the remaining entries.
            try
            {
                if (!Directory.Exists(from))
                    return;

                // 如果目标路径不存在,则创建目标路径
                if (!Directory.Exists(to))
                {
                    Directory.CreateDirectory(to);
                }

                // 得到原文件根目录下的所有文件夹
                foreach (string file in Directory.GetDirectories(from))
                {
                    // Recurses into each subdirectory, building the target as to\name\.
                    // Path.GetFileName on the source path returns the directory name here.
                    CopyFolder(file + @"\", to + @"\" + Path.GetFileName(file) + @"\");
                }
                
                // 得到原文件根目录下的所有文件
                foreach (string file in Directory.GetFiles(from))
                {
                    // Existing files at the target are overwritten.
                    File.Copy(file, to + @"\" + Path.GetFileName(file), true);
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
            
        }

        /// <summary>
        /// Sends postDataStr as a UTF-8 form-urlencoded body. It returns "" in every case,
        /// including success.
        /// </summary>
        public static string HttpPost(string Url, string postDataStr)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The length is counted in UTF-8 bytes, not characters, so it matches the bytes
                // written below.
                request.ContentLength = Encoding.UTF8.GetByteCount(postDataStr);
                using (Stream myRequestStream = request.GetRequestStream())
                {
                    UTF8Encoding encoder = new UTF8Encoding();
                    Byte[] byte1 = encoder.GetBytes(postDataStr);
                    myRequestStream.Write(byte1, 0, byte1.Length);
                    myRequestStream.Close();
                }
            }
            catch(Exception e)
            {
                Console.Write(e.Message);
            }
            return ("");
        }

        /// <summary>
        /// Post file and parameters to server
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <param name="postArgs"></param>
        /// <returns></returns>
        public static String HttpUploadFile(String url, String path, Dictionary<String, Object> postArgs)
        {
            // Any exception while reading the file, sending, or reading the reply makes the method
            // return "".
            try
            {
                //读入文件
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                // The whole file is read into memory before the request is built.
                byte[] fileData = new byte[fs.Length];
                fs.Read(fileData, 0, fileData.Length);
                fs.Close();
                //获得文件名字
                int p = path.LastIndexOf("\\");
                String fileName = path.Substring(p + 1);
                //生成Boundary
                String boundary = DateTime.Now.Ticks.ToString("X");
                String newLine = "\r\n";
                String boundarySplit = "\r\n--" + boundary + "\r\n";
                String boundaryEnd = "\r\n--" + boundary + "--\r\n";
                // The file part comes first. Because boundarySplit starts with CRLF, the body
                // opens with an empty line before the first boundary.
                String fileArgsData = boundarySplit
                    + "Content-Type: application/x-zip-compressed"
                    + newLine
                    + "Content-Disposition: form-data; filename=\"" + fileName + "\"; name=\"file\""
                    + newLine + newLine;
                // A fixed field devicetype=pc is always sent, before the caller's fields.
                String postArgsData = boundarySplit + "Content-Type: text/plain" + newLine
                + "Content-Disposition: form-data; name=\"devicetype\""
                + newLine + newLine + "pc";

                foreach (KeyValuePair<String, Object> key in postArgs)
                {
                    String dataType = postArgs[key.Key].GetType().Name;
                    // Each entry becomes a text part with its key in lower case and its value's
                    // ToString(). For example, {"UserId", 42} is sent as field "userid" with body
                    // "42".
                    postArgsData += boundarySplit + "Content-Type: text/plain" + newLine
                        + "Content-Disposition: form-data; name=\"" + key.Key.ToLower() + "\""
                        + newLine + newLine
                        + postArgs[key.Key];
                }
                postArgsData += boundaryEnd;
                //连接url
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                // The boundary named here must match the one written in the body parts.
                httpWebRequest.ContentType = "multipart/form-data;"+"charset=utf-8;"
                    + "boundary=" + boundary;
                Stream requestStream = httpWebRequest.GetRequestStream();
                StreamWriter streamWriter = new StreamWriter(requestStream,
                    Encoding.GetEncoding("UTF-8"));

                //准备文件流
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] buffer = encoding.GetBytes(fileArgsData);
                // Write order: file part headers, then the raw file bytes, then all text fields,
                // then the closing boundary.
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Write(fileData, 0, fileData.Length);

                //准备参数流
                buffer = encoding.GetBytes(postArgsData);
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();
                //获得结果
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream,
                    Encoding.GetEncoding("utf-8"));
                // The server reply is read whole as UTF-8 and returned as is.
                String responseStr = streamReader.ReadToEnd();

                streamReader.Close();
                responseStream.Close();
                return responseStr;
            }
            catch
            {
                return "";
            }
        }
    }
}
