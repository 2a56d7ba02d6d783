/*
 * Converts byte buffers to and from DES-encrypted and gzip-compressed memory streams, tracing each
 * step's input and output sizes. The four static methods are independent, so a caller can chain
 * them and reverse the chain in the opposite order. Each method that returns a stream rewinds it
 * to position 0, so it can be read or passed on directly.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Diagnostics;

namespace CLRTools
{
    public class CryptoZip
    {
        public static byte[] DecryptFromMemoryStream(MemoryStream aStream)
        {
            Trace.WriteLine("Decrypt buffer input size: " + aStream.Length.ToString());

            // Key and IV must match those in EncryptToMemoryStream, or the padding check fails and
            // Read throws a CryptographicException.
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            desProvider.Key = System.Text.ASCIIEncoding.ASCII.GetBytes("CHANGEME");
            desProvider.IV = System.Text.ASCIIEncoding.ASCII.GetBytes("CHANGEME");
            // Decryption reads from aStream's current position, so the caller must rewind it
            // first; disposing the CryptoStream also closes aStream.
            using (CryptoStream cryptStream = new CryptoStream(aStream, desProvider.CreateDecryptor(), CryptoStreamMode.Read))
            {
                byte[] result = null;
                using (MemoryStream tempStream = new MemoryStream())
                {
                    byte[] buffer = new byte[1 * 1024 * 1024];
                    int cnt = 0;
                    // Reads in 1 MiB chunks until Read returns 0 at the end of the input.
                    while ((cnt = cryptStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        tempStream.Write(buffer, 0, cnt);
                    }

                    tempStream.Flush();
                    tempStream.Seek(0, SeekOrigin.Begin);

                    result = tempStream.ToArray();

                    Trace.WriteLine("Decrypt buffer output size: " + result.Length.ToString());
                }

                return result;
            }
        }

        public static MemoryStream EncryptToMemoryStream(byte[] aBuffer)
        {
            Trace.WriteLine("Encrypt buffer input size: " + aBuffer.Length.ToString());

            MemoryStream result = new MemoryStream();
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            desProvider.Key = System.Text.ASCIIEncoding.ASCII.GetBytes("CHANGEME");
            desProvider.IV = System.Text.ASCIIEncoding.ASCII.GetBytes("CHANGEME");
            // The CryptoStream is left undisposed because disposing it would close result;
            // FlushFinalBlock writes the last padded block. With PKCS7 padding the output is the
            // input rounded up to a multiple of 8, plus a full block when already aligned, e.g. 10
            // bytes give 16 and 16 give 24.
            CryptoStream cryptStream = new CryptoStream(result, desProvider.CreateEncryptor(), CryptoStreamMode.Write);
            cryptStream.Write(aBuffer, 0, aBuffer.Length);
            cryptStream.FlushFinalBlock();
            result.Flush();
            result.Seek(0, SeekOrigin.Begin);
            Trace.WriteLine("Encrypt buffer output size: " + result.Length.ToString());
            return result;
        }


        public static MemoryStream CompressStreamToMemoryStream(MemoryStream aStream)
        {
            Trace.WriteLine("Zip buffer input size: " + aStream.Length.ToString());
            MemoryStream result = new MemoryStream();
            // leaveOpen is true so closing the GZipStream, which writes the gzip footer, leaves
            // result usable.
            GZipStream zipStream = new GZipStream(result, CompressionMode.Compress, true);
            // ToArray copies the whole stream regardless of its current position.
            byte[] buffer = aStream.ToArray();

            Trace.WriteLine("Zip buffer array size: " + buffer.Length.ToString());

            zipStream.Write(buffer, 0, buffer.Length);
            zipStream.Flush();
            zipStream.Close();
            result.Flush();
            result.Seek(0, SeekOrigin.Begin);
            Trace.WriteLine("Zip buffer output size: " + result.Length.ToString());
            return result;
        }

        public static MemoryStream DecompressStreamToMemoryStream(MemoryStream aStream)
        {
            Trace.WriteLine("Unzip buffer input size: " + aStream.Length.ToString());
            // Decompression starts at aStream's current position, and disposing the GZipStream
            // closes aStream as well.
            using (GZipStream zipStream = new GZipStream(aStream, CompressionMode.Decompress))
            {
                MemoryStream result = new MemoryStream();
                byte[] buffer = new byte[1 * 1024 * 1024];
                int cnt = 0;
                // The last pass writes 0 bytes when Read reaches the end, which leaves result
                // unchanged.
                do
                {
                    cnt = zipStream.Read(buffer, 0, buffer.Length);
                    result.Write(buffer, 0, cnt);
                } while (cnt > 0);

                result.Flush();
                result.Seek(0, SeekOrigin.Begin);

                Trace.WriteLine("Unzip buffer output size: " + result.Length.ToString());

                return result;
            }
        }

    }
}
