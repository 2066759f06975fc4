/*
 * Reads data packages stored as zip archives. Read opens an archive and builds a model from the
 * year, codes and account type in its info entry. VerifySBZip runs Read over a batch of paths and
 * keeps only packages whose region code matches a prefix. ReadTable loads one table entry as a
 * DataTable. Every call opens and disposes the archive itself, so no archive handle outlives a
 * call; the path kept in ZipPath is the link from a verified package to later ReadTable calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Beldevo.Year_2020_Rep.DataTransService
{
    /// <summary>
    /// 数据包信息. 数据包是一个 zip: info.xml (Year, XXDM, DQDM, AccountType) 加每张表一个 {表名}.xml (带架构的 DataTable)
    /// </summary>
    public class ZipFileModel
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ZipFileModel));

        /// <summary>
        /// 数据包中的信息文件
        /// </summary>
        internal const string InfoFileName = "info.xml";

        #region 属性

        /// <summary>
        /// 数据年度
        /// </summary>
        private string _Year;
        public string Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        /// <summary>
        /// 学校(单位)代码
        /// </summary>
        private string _XXDM;
        public string XXDM
        {
            get { return _XXDM; }
            set { _XXDM = value; }
        }

        /// <summary>
        /// 地区代码
        /// </summary>
        private string _DQDM;
        public string DQDM
        {
            get { return _DQDM; }
            set { _DQDM = value; }
        }

        /// <summary>
        /// 账套类型 (AccountTypeOptions)
        /// </summary>
        private int _AccountType;
        public int AccountType
        {
            get { return _AccountType; }
            set { _AccountType = value; }
        }

        /// <summary>
        /// 数据包路径
        /// </summary>
        private string _ZipPath;
        public string ZipPath
        {
            get { return _ZipPath; }
            set { _ZipPath = value; }
        }

        /// <summary>
        /// 出错信息
        /// </summary>
        private string _ErrorInfo;
        public string ErrorInfo
        {
            get { return _ErrorInfo; }
            set { _ErrorInfo = value; }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 校验上报数据包: 返回能读出信息且属于该地区 (地区代码以 dqdm 开头) 的数据包
        /// </summary>
        public static List<ZipFileModel> VerifySBZip(string[] zipPaths, string dqdm)
        {
            // Paths that fail to read or belong to another region are logged and skipped, so the
            // result keeps the order of zipPaths but can be shorter, or empty.
            List<ZipFileModel> list = new List<ZipFileModel>();
            foreach (string zipPath in zipPaths)
            {
                try
                {
                    ZipFileModel info = Read(zipPath);
                    // A null or empty dqdm turns the region filter off. Otherwise it is a prefix
                    // test: with dqdm 3201, a package whose DQDM is 320102 is kept, while one with
                    // 3301 or no DQDM is logged and skipped.
                    if (!string.IsNullOrEmpty(dqdm) && (info.DQDM == null || !info.DQDM.StartsWith(dqdm)))
                    {
                        log.Error(string.Format("数据包{0}的地区{1}不属于{2}", zipPath, info.DQDM, dqdm));
                        continue;
                    }
                    list.Add(info);
                }
                catch (Exception ex)
                {
                    // Any exception from opening or parsing, including the missing info entry
                    // thrown by Read, ends up here, so one bad package does not stop the rest of
                    // the batch.
                    log.Error(string.Format("数据包{0}无法读取", zipPath), ex);
                }
            }
            return list;
        }

        /// <summary>
        /// 读取数据包的信息文件
        /// </summary>
        internal static ZipFileModel Read(string zipPath)
        {
            // The archive is disposed before Read returns; the model keeps only the path, never an
            // open archive.
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            {
                ZipArchiveEntry entry = zip.GetEntry(InfoFileName);
                if (entry == null)
                    throw new InvalidDataException("数据包中没有" + InfoFileName);
                using (Stream stream = entry.Open())
                {
                    // XDocument.Load throws on malformed XML, and that exception passes to the
                    // caller unchanged.
                    XElement root = XDocument.Load(stream).Root;
                    // Missing elements become null strings through the explicit XElement casts.
                    // AccountType uses a nullable int cast, so a missing element gives 0 but a
                    // non-numeric value throws FormatException.
                    return new ZipFileModel
                    {
                        Year = (string)root.Element("Year"),
                        XXDM = (string)root.Element("XXDM"),
                        DQDM = (string)root.Element("DQDM"),
                        AccountType = (int?)root.Element("AccountType") ?? 0,
                        ZipPath = zipPath
                    };
                }
            }
        }

        /// <summary>
        /// 读取数据包中的一张表, 包中没有该表时返回空表
        /// </summary>
        internal static DataTable ReadTable(string zipPath, string table)
        {
            // The table is named before the lookup so that, when the entry is absent, the caller
            // still gets an empty table carrying the requested name.
            DataTable result = new DataTable(table);
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            {
                // The entry name is the table name plus .xml, so the table name j1 is read from
                // j1.xml.
                ZipArchiveEntry entry = zip.GetEntry(table + ".xml");
                if (entry != null)
                {
                    using (Stream stream = entry.Open())
                    {
                        // ReadXml takes its columns from the schema stored in the entry and then
                        // loads the rows into the named table.
                        result.ReadXml(stream);
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
