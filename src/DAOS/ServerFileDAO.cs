/*
 * Stores and queries metadata rows for uploaded files in Server_Files, one row per file with its
 * owner, folder, stored name, hash, tag and remark. Inserting returns the new fileid, deleting
 * only flags the row, and ExistsFileHash finds a live file with the same hash, folder and tag.
 * Reads map rows onto ServerFileModel, either one at a time, by a list of ids, or in pages through
 * ExecutePagination.
 */
using System;
using System.IO;

namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// 文件服务器数据访问
    /// </summary>
    public class ServerFileDAO : ObviRex.Data.DAOS.DAO
    {
        protected override string InitScriptFileName => "serverfile.txt";
        public ServerFileDAO(Database p_db, int p_userid) : base(p_db, p_userid)
        {

        }
        /// <summary>
        /// 插入文件控制器文件表数据表，改方法等价于上传文件
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="folderid"></param>
        /// <param name="name"></param>
        /// <param name="originalName"></param>
        /// <param name="hash"></param>
        /// <param name="remark"></param>
        public int InsertServerFile(int userid, int? folderid, string name, string originalName, string hash, string tag, string remark)
        {
            var sql_txt = "INSERT INTO `Server_Files`(`userid`,`folderid`,`name`,`originalName`,`extensionName`,`hash`,`tag`,`remark`)VALUES(@userid,@folderid,@name,@originalName,@extensionName,@hash,@tag,@remark);SELECT LAST_INSERT_ID();";
            // Path.GetExtension keeps the leading dot, gives an empty string when there is no
            // extension and null for a null name. Lower-casing stores "Photo.JPG" as ".jpg", the
            // form isImage compares against.
            string extensionName = Path.GetExtension(originalName);
            if (extensionName != null)
                extensionName = extensionName.ToLower();
            // The trailing SELECT LAST_INSERT_ID() makes ExecuteInt32 return the fileid generated
            // for this row.
            return db.ExecuteInt32(sql_txt, new { userid, folderid, name, originalName, extensionName, hash, tag, remark });
        }
        public int UpdateServerFile(int fileid, string originalName, string hash, string remark)
        {
            // The extension is recomputed from the new original name, so the stored extension
            // follows the replacement file.
            string extensionName = Path.GetExtension(originalName);
            if (extensionName != null)
                extensionName = extensionName.ToLower();
            // updateTime comes from the database clock, while name, folder and tag keep their
            // values.
            var sql_txt = "UPDATE `Server_Files` SET `originalName`=@originalName,`updateTime`=NOW(),`extensionName`=@extensionName,`hash`=@hash,`remark`=@remark  WHERE `fileid`=@fileid;";
            return db.ExecuteNonQuery(sql_txt, new { fileid, originalName, extensionName, hash, remark });
        }
        /// <summary>
        /// 更换文件夹
        /// </summary>
        /// <param name="fileid"></param>
        /// <param name="folderid"></param>
        public void ChangeFolder(int fileid, int? folderid)
        {
            var sql_txt = "UPDATE `Server_Files` SET `folderid`=@folderid WHERE `fileid`=@fileid;";
            db.ExecuteNonQuery(sql_txt, new { fileid, folderid });
        }
        public int DeleteServerFile(int fileid)
        {

            // A soft delete: the row stays, marked by isDelete and deleteTime. GetServerFile still
            // returns it, while ExistsFileHash ignores it.
            var sql_txt = "UPDATE `Server_Files` SET `isDelete`=TRUE,`deleteTime`=NOW()  WHERE `fileid`=@fileid;";
            return db.ExecuteNonQuery(sql_txt, new { fileid });
        }
        /// <summary>
        /// 检测文件是否已经存在
        /// </summary>
        /// <param name="folderid"></param>
        /// <param name="hash"></param>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public bool ExistsFileHash(int? folderid, string hash, string tag, out int? fileid)
        {
            // In SQL, = NULL never matches, so a null folderid or tag switches that test to IS
            // NULL. The parameter object is passed whole even when the text no longer references
            // one of its members.
            var sql_txt = "SELECT `fileid` FROM `Server_Files` WHERE " + (folderid.HasValue ? "`folderid`=@folderid" : "`folderid` is NULL") + " AND `hash`=@hash AND `isDelete`=FALSE AND " + (tag == null ? "`tag` is NULL" : "`tag`=@tag") + ";";
            // No matching row gives a null fileid, and so false.
            fileid = db.ExecuteScalar<int?>(sql_txt, new { hash, folderid, tag });
            return fileid.HasValue;
        }
        public ServerFileModel GetServerFile(int fileid)
        {
            var sql_txt = "SELECT `fileid`,`userid`,`folderid`,`name`,`hash`,`originalName`,`uploadTime`,`updateTime`,`deleteTime`,`isDelete`,`extensionName`,`tag`,`remark` FROM `Server_Files` WHERE `fileid`=@fileid;";
            return db.ExecuteObject<ServerFileModel>(sql_txt, new { fileid });
        }
        public ServerFileModel[] GetServerFiles(int[] ids)
        {
            // An empty list returns early, because IN () with nothing inside is not valid SQL. The
            // ids are ints, so joining them into the text yields only digits, signs and commas,
            // e.g. 3,7,9.
            if (ids == null || ids.Length == 0)
                return new ServerFileModel[0];
            var sql_txt = "SELECT `fileid`,`userid`,`folderid`,`name`,`hash`,`originalName`,`uploadTime`,`updateTime`,`deleteTime`,`isDelete`,`extensionName`,`tag`,`remark` FROM `Server_Files` WHERE `fileid` IN (" + string.Join(",", ids) + ");";
            return db.ExecuteArray<ServerFileModel>(sql_txt);
        }
        public ServerFileModel GetServerFile(string filename)
        {
            // Matches the stored name, not the original upload name.
            var sql_txt = "SELECT `fileid`,`userid`,`folderid`,`name`,`hash`,`originalName`,`uploadTime`,`updateTime`,`deleteTime`,`isDelete`,`extensionName`,`tag`,`remark` FROM `Server_Files` WHERE `name`=@filename;";
            return db.ExecuteObject<ServerFileModel>(sql_txt, new { filename });
        }
        /// <summary>
        /// 获取用户的所有文件
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="pageindex"></param>
        /// <param name="countOnPage"></param>
        /// <returns></returns>
        public SqlPagination<ServerFileModel> GetServerFilesByUser(int uid, int pageindex, int countOnPage)
        {
            // Returns newest uploads first, including deleted rows, since no isDelete filter is
            // applied.
            var sql_txt = "SELECT `fileid`,`userid`,`folderid`,`name`,`hash`,`originalName`,`uploadTime`,`updateTime`,`deleteTime`,`isDelete`,`extensionName`,`tag`,`remark` FROM `Server_Files` WHERE `userid`=@uid order by `uploadTime` DESC;";
            return db.ExecutePagination<ServerFileModel>(sql_txt, countOnPage, pageindex, new { uid });
        }
        /// <summary>
        /// 根据指定条件获取文件
        /// </summary>
        /// <param name="condition">条件:相对于where后面的子句字符串</param>
        /// <param name="pageindex"></param>
        /// <param name="countOnPage"></param>
        /// <returns></returns>
        public SqlPagination<ServerFileModel> GetServerFiles(string condition, object paras, int pageindex, int countOnPage)
        {
            // The 1=1 lets condition be appended with AND, or dropped when blank so that every row
            // is returned. condition is inserted as text, and its placeholders are bound from
            // paras.
            var sql_txt = "SELECT `fileid`,`userid`,`folderid`,`name`,`hash`,`originalName`,`uploadTime`,`updateTime`,`deleteTime`,`isDelete`,`extensionName`,`tag`,`remark` FROM `Server_Files` WHERE 1=1 " + (string.IsNullOrWhiteSpace(condition) ? "" : "AND " + condition) + " order by `fileid` DESC;";
            return db.ExecutePagination<ServerFileModel>(sql_txt, countOnPage, pageindex, paras);
        }
    }
    public class ServerFileModel
    {
        /// <summary>
        /// 文件id
        /// </summary>
        public int fileid { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int userid { get; set; }
        /// <summary>
        /// 文件夹ID
        /// </summary>
        public int? folderid { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 文件访问名称
        /// </summary>
        public string visitName
        {
            get
            {
                // fileid 42 and name "a.png" give "42_a.png".
                return $"{fileid}_{name}";
            }
        }
        /// <summary>
        /// sha1散列值
        /// </summary>
        public string hash { get; set; }
        /// <summary>
        /// 原始文件名称
        /// </summary>
        public string originalName { set; get; }
        /// <summary>
        /// 文件扩展名，含.
        /// </summary>
        public string extensionName { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime uploadTime { set; get; }
        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime updateTime { get; set; }
        /// <summary>
        /// 删除时间
        /// </summary>
        public DateTime? deleteTime { get; set; }
        public bool isDelete { get; set; }
        public string tag { get; set; }
        public string remark { get; set; }
        public bool isImage
        {
            get
            {
                // The switch is case-sensitive and expects the leading dot, matching the
                // lower-cased value stored on insert and update. A null extension returns false.
                switch (extensionName)
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".bmp":
                    case ".gif":
                    case ".tiff":
                    case ".ico":
                    case ".svg":
                    case ".webp":
                        return true;
                }
                return false;
            }
        }
    }
}
