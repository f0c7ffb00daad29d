/*
 * Packs a directory into a zip archive and unpacks an archive into a directory. Entry names are
 * read and written with Chinese code pages. Both methods return success as a bool and log errors
 * instead of throwing them.
 */
using System;
using System.Text;
using Ionic.Zip;

namespace JalriMex.CcTool.Utility
{
    public class ZipUtil : BaseUtil
    {
        /// <summary>
        /// 压缩文件
        /// </summary>
        public static bool ExeComp(string From, string To)
        {
            try
            {
                // Entry names are written in GBK. The contents of From go into a new archive saved
                // at To.
                using (ZipFile zip = new ZipFile(System.Text.Encoding.GetEncoding("GBK")))
                {
                    zip.AddDirectory(From);
                    zip.Save(To);
                    return true;
                }
            }
            catch (Exception error)
            {
                Log.Error("ZipUtil=>ExeComp=>Exception=>" + error.Message);
                return false;
            }
        }
        public static bool ExeAllDeComp(string From, string To, bool delSour = false, bool overwrite = true)
        {
            bool result = false;
            try
            {
                if (!System.IO.Directory.Exists(To))
                {
                    System.IO.Directory.CreateDirectory(To);
                }
                // Entry names are read as gb2312, and the overwrite flag decides whether existing
                // files are replaced or skipped.
                using (ZipFile zip = ZipFile.Read(From, new ReadOptions { Encoding = Encoding.GetEncoding("gb2312") }))
                {
                    foreach (ZipEntry z in zip)
                    {
                        z.Extract(To, overwrite ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.DoNotOverwrite);
                        // result becomes true only after an entry has been extracted, so an empty
                        // archive returns false.
                        result = true;
                    }
                }
                // The source file is deleted whenever extraction ended without an exception, even
                // for an empty archive. An exception skips the deletion and returns false, even if
                // some entries were already written.
                if (delSour)
                {
                    System.IO.File.Delete(From);
                }
            }
            catch (Exception error)
            {
                result = false;
                Log.Error("ZipUtil=>ExeAllDeComp=>Exception=>" + error.Message);
            }
            return result;
        }
    }
}
