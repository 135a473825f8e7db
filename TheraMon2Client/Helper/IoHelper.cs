/*
 * Keeps one zip archive per device serial, named "{serial}_upload.dat", in a "TheraMon" folder
 * under the user's temp directory. CreateUploadFile creates the folder and an empty archive. Save
 * and SaveUserMemory each serialize a list to XML and write it as one entry of that archive, so
 * both entries can sit side by side. Only CreateUploadFile creates the folder, so it has to run
 * before the save methods whenever the folder may be missing. GetUploadFileName gives the archive
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;
using TheraMon2Client.Communication.Interfaces.Models;

namespace TheraMon2Client.Helper
{
    internal static class IoHelper
    {
        #region Fields

        /// <summary>
        /// This field hides System.IO.Path, which is why the framework class is written out in full
        /// throughout this class.
        /// </summary>
        private static readonly string Path;

        #endregion

        #region Constructor

        static IoHelper()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TheraMon");
        }

        #endregion

        #region Methods

        internal static void CreateUploadFile(string serial)
        {
            try
            {
                if (!Directory.Exists(Path)) { Directory.CreateDirectory(Path); }
                var zipName = string.Format("{0}_upload.dat", serial);
                var pathName = System.IO.Path.Combine(Path, zipName);

                // An existing archive is left untouched, so entries saved earlier are not wiped.
                if (File.Exists(pathName)) { return; }
                var zip = new ZipFile();
                // Saving a new ZipFile with no entries writes a valid empty archive.
                zip.Save(pathName);
            }
            catch
            {
                //ignore
            }
        }

        internal static void SaveUserMemory(string serial, List<string> items)
        {
            var zipName = string.Format("{0}_upload.dat", serial);
            var pathName = System.IO.Path.Combine(Path, zipName);
            var fileName = string.Format("{0}_mem.xml", serial);
            ZipFile oldZip = null;
            try
            {
                // A missing or unreadable archive throws here and is replaced by a new empty one
                // below, so a corrupt file loses its other entries at the next save.
                oldZip = ZipFile.Read(pathName);
            }
            catch
            {
                oldZip = null;
            }
            if (oldZip == null) { oldZip = new ZipFile(); }

            using (var zip = oldZip)
            {
                try
                {
                    var ns = new XmlSerializerNamespaces();
                    var serializer = new XmlSerializer(items.GetType());
                    var stream = new MemoryStream();
                    serializer.Serialize(stream, items, ns);

                    // The entry is read from the stream's current position, so without the rewind
                    // it would come out empty.
                    stream.Seek(0, SeekOrigin.Begin);

                    // The indexer returns null when no entry has this name, which decides between
                    // adding and replacing.
                    if (zip[fileName] == null)
                    {
                        zip.AddEntry(fileName, stream);
                    }
                    else
                    {
                        zip.UpdateEntry(fileName, stream);
                    }
                    // The archive reads the memory stream while it saves, so the stream has to
                    // stay open until this call. For serial "A12" this writes
                    // TheraMon\A12_upload.dat.
                    zip.Save(pathName);
                }
                catch (Exception)
                {
                    // Errors are passed on to the caller here, unlike in CreateUploadFile, which
                    // swallows them.
                    throw;
                }
            }
        }

        internal static void Save(string serial, List<MeasureItemClient> items)
        {
            var zipName = string.Format("{0}_upload.dat", serial);
            var pathName = System.IO.Path.Combine(Path, zipName);
            // The entry is named "{serial}.xml", while SaveUserMemory uses "{serial}_mem.xml", so
            // the two entries never overwrite each other.
            var fileName = string.Format("{0}.xml", serial);
            ZipFile oldZip = null;
            try
            {
                oldZip = ZipFile.Read(pathName);
            }
            catch
            {
                oldZip = null;
            }
            if (oldZip == null) { oldZip = new ZipFile(); }

            using (var zip = oldZip)
            {
                try
                {
                    var ns = new XmlSerializerNamespaces();
                    var serializer = new XmlSerializer(items.GetType());
                    var stream = new MemoryStream();
                    serializer.Serialize(stream, items, ns);

                    stream.Seek(0, SeekOrigin.Begin);

                    if (zip[fileName] == null)
                    {
                        zip.AddEntry(fileName, stream);
                    }
                    else
                    {
                        zip.UpdateEntry(fileName, stream);
                    }
                    zip.Save(pathName);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        internal static string GetUploadFileName(string serial)
        {
            string zipName = string.Format("{0}_upload.dat", serial);
            return System.IO.Path.Combine(Path, zipName);
        }

        #endregion
    }
}
