using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.BZip2;

namespace Cyrotor.IO
{
    /// <summary>
    /// This class implements compression and uncompression methods to stream
    /// </summary>
    public static class StreamExtension
    {
        #region Attribute

        /// <summary>
        /// Buffer used in the Compress and uncompress methods
        /// </summary>
        private static byte[] buffer = new byte[16384];

        #endregion Attribute

        #region Private Methode
        /// <summary>
        /// Copy a stream to another and this by segments of 16384 bytes.
        /// The use of this method permit to save memory and consume less of it for larges files.
        /// </summary>
        /// <param name="source">The stream from which to copy <c>destination</c>.</param>
        /// <param name="destination">The destination stream.</param>
        public static void CopyTo(this Stream source, Stream destination)
        {
            int readLength;
            byte[] chunk = new byte[buffer.Length];
            while ((readLength = source.Read(chunk, 0, chunk.Length)) > 0)
            {
                destination.Write(chunk, 0, readLength);
            }
        }
        #endregion Private Methode

        #region Public Methode

        /// <summary>
        /// Compress the stream <c>src</c> by convert it in an array of <c>byte</c>.
        /// </summary>
        /// <param name="source">The stream to compress.</param>
        /// <returns>Array of <c>byte</c> containing the compressed stream <c>src</c>.</returns>
        public static byte[] Compress(this Stream source)
        {
            MemoryStream dst = new MemoryStream();

            //Creat the compressing obj which contain the dst obj.
            try
            {
                using (BZip2OutputStream bzip2Output = new BZip2OutputStream(dst))
                {
                    //Copy the src stream in the Bzip2 stream witch compress it.
                    source.CopyTo(bzip2Output);
                }
            }
            catch
            {
                throw;
            }

            //Return the stream compressed convert in ba array of byte.
            return dst.ToArray();
        }

        /// <summary>
        /// Uncompress the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static byte[] Uncompress(this Stream source)
        {
            MemoryStream dst = new MemoryStream();

            //Creat the uncompressing obj which reads the src obj.
            try
            {
                using (BZip2InputStream bzip2Input = new BZip2InputStream(source))
                {
                    //Copy the Bzip2 stream witch uncompress the src stream in the dst stream.
                    bzip2Input.CopyTo(dst);
                }
            }
            catch
            {
                throw;
            }

            //Return the stream ucompressed convert in ba array of byte.
            return dst.ToArray();
        }
        #endregion
    }
}
