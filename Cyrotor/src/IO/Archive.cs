using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace Cyrotor.IO
{
    #region Enumeration

    /// <summary>
    /// This enumeration specifies the mode for an archive.
    /// </summary>
    public enum ArchiveMode
    {
        Read,
        Write,
        Create,

        /// <summary>
        /// Opens a resource.
        /// </summary>
        Open,

        /// <summary>
        /// Opens a resource if it exists, or creates a new resource if not.
        /// </summary>
        OpenOrCreate,
    }

    /// <summary>
    /// This enumeration specifies the compression method of an
    /// archived resource.
    /// </summary>
    public enum CompressionMethod
    {
        /// <summary>
        /// Uncompressed: resource is not compressed.
        /// </summary>
        Uncompressed = 0,

        /// <summary>
        /// Compressed using Lempel-Ziv-Welch algorithm - Obsolete
        /// </summary>
        LZW = 1,
        // Methods 2 to 7 are reserved and unused.

        /// <summary>
        /// Deflated: resource is compressed.
        /// </summary>
        Compressed = 8,

        /// <summary>
        /// A BZip2 compression method.
        /// </summary>
        /// <remarks>This doesn't appear in the Zip specification.</remarks>
        BZip2 = 12
    }

    #endregion Enumeration

    /// <summary>
    /// Wraps a zip file archive.
    /// </summary>
    public class Archive : IDisposable
    {
        #region Attribut

        /// <summary>
        /// The cached list of entries contained in the zip archive.
        /// </summary>
        ZipEntry[] entries;

        /// <summary>
        /// true if the cached list of entries must be rebuilt.
        /// </summary>
        bool isDirty;

        #endregion Attribut

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Archive"/> class.
        /// </summary>
        private Archive()
        {
            ZipFile = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Archive"/> class.
        /// </summary>
        private Archive(string filePath)
        {
            ZipFile = ZipFile.Create(filePath);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Archive"/> class.
        /// </summary>
        ~Archive()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);

            // Std. Finalizer
            GC.SuppressFinalize(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the list of entries contained in the zip archive
        /// </summary>
        public ZipEntry[] Entries
        {
            get
            {
                if (ZipFile == null)
                {
                    throw new Exception("Invalid Archive initialisation");
                }

                if (entries == null || isDirty)
                {
                    entries = new ZipEntry[ZipFile.Count];
                    for (int i = 0; i < ZipFile.Count; i++)
                    {
                        entries[i] = ZipFile[i];
                    }

                    isDirty = false;
                }
                return entries;
            }
        }

        /// <summary>
        /// Gets the full path of the zip file archive.
        /// </summary>
        public string Name
        {
            get
            {
                if (ZipFile == null)
                {
                    return string.Empty;
                }

                return ZipFile.Name;
            }
        }

        /// <summary>
        /// Gets the zip file.
        /// </summary>
        private ZipFile ZipFile { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Creates the archive from the file path specified in parameters.
        /// </summary>
        /// <param name="filepath">The file path.</param>
        /// <returns>An initialized instance of the <see cref="Archive" /> class.</returns>
        public static Archive Create(string filepath)
        {
            return new Archive(filepath);
        }

        /// <summary>
        /// Gets all zip entries matching the searchpattern parameters
        /// </summary>
        /// <example>*, *.*, *file1*, file1.file2, file1.fi?e?</example>
        public ZipEntry[] GetZipEntries(string searchPattern)
        {
            if (ZipFile == null)
            {
                return new ZipEntry[0];
            }

            List<ZipEntry> matches = new List<ZipEntry>();
            var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(searchPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            for (int i = 0; i < ZipFile.Count; i++)
            {
                if (regex.IsMatch(ZipFile[i].Name))
                {
                    matches.Add(ZipFile[i]);
                }
            }
            return matches.ToArray();
        }

        /// <summary>
        /// Open the archive specified by the path and openmode
        /// </summary>
        public static Archive Open(string filePath, ArchiveMode archiveMode)
        {
            ZipFile zipFile = null;
            switch (archiveMode)
            {
                case ArchiveMode.Open:
                    if (File.Exists(filePath))
                    {
                        FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite);
                        zipFile = new ZipFile(fs) { IsStreamOwner = true };
                    }
                    break;
                case ArchiveMode.OpenOrCreate:
                    if (File.Exists(filePath))
                    {
                        FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite);
                        zipFile = new ZipFile(fs) { IsStreamOwner = true };
                    }
                    else
                    {
                        zipFile = ZipFile.Create(filePath);
                    }
                    break;
            }

            if (zipFile != null)
            {
                return new Archive { ZipFile = zipFile };
            }

            return null;
        }

        /// <summary>
        /// Adds the specified source file to the archive
        /// </summary>
        public void Add(string fileName, MemoryStream inputStream, CompressionMethod compressionMethod = CompressionMethod.Compressed)
        {
            if (ZipFile == null)
            {
                throw new Exception("Invalid Archive initialisation");
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // We have to copy the inputstream because sharpziplib is supposed to close the stream (Bug in sharpziplib ?)
                inputStream.WriteTo(stream);
                ZipFile.BeginUpdate();
                StaticDataSource sds = new StaticDataSource();
                sds.SetStream(stream);

                switch (compressionMethod)
                {
                    case CompressionMethod.Uncompressed:
                        ZipFile.Add(sds, fileName, ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored);
                        break;
                    default:
                        ZipFile.Add(sds, fileName);
                        break;
                }

                ZipFile.CommitUpdate();
            }
            isDirty = true;
        }

        /// <summary>
        /// Close the current archive
        /// </summary>
        public void Close()
        {
            if (ZipFile != null)
            {
                ZipFile.Close();
            }
        }

        /// <summary>
        /// Try to get the specified file from the archive
        /// </summary>
        public bool TryGet(string fileName, out MemoryStream stream)
        {
            stream = null;
            if (ZipFile == null)
            {
                return false;
            }

            ZipEntry entry = ZipFile.GetEntry(fileName);
            if (entry == null)
            {
                return false;
            }

            // We have to copy the stream because sharpziplib is supposed to close the stream (Bug in sharpziplib ?)
            stream = new MemoryStream();
            ZipFile.GetInputStream(entry).CopyTo(stream);
            stream.Position = 0;
            return true;
        }

        /// <summary>
        /// Releases the base stream and free its ressource.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Remove the specified file from the archive
        /// </summary>
        public void Remove(string fileName)
        {
            if (ZipFile == null)
            {
                return;
            }

            ZipEntry entry = ZipFile.GetEntry(fileName);
            if (entry != null)
            {
                ZipFile.BeginUpdate();
                ZipFile.Delete(entry);
                ZipFile.CommitUpdate();
                isDirty = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// if this parameter value is <c>false</c>, release only the unmanaged resources
        /// by specifying the value <c>false</c>..
        /// </param>
        private void Dispose(bool disposing)
        {
            if (ZipFile != null)
            {
                ZipFile.Close();
                ZipFile = null;
            }
        }

        /// <summary>
        /// Read the input stream fully
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        #endregion Public Methods

        #region Wrapper Class

        /// <summary>
        /// Wrapper class to use a memory stream as a IStaticDataSource
        /// </summary>
        private class StaticDataSource : IStaticDataSource
        {
            #region Attribut

            Stream stream;

            #endregion Attribut

            #region Public Methods

            public Stream GetSource()
            {
                return stream;
            }

            public void SetStream(Stream inputStream)
            {
                stream = inputStream;
                stream.Position = 0;
            }

            #endregion Public Methods
        }

        #endregion Class
    }
}
