/*
 * Reads and writes a table of administrative areas, linked into a tree through each row's
 * parentCode. Lookups by code, level or parent map rows onto DistrictAreaInfo through the
 * inherited db helper. GetFullName climbs the tree with repeated GetArea calls, and
 * UpdateDistrictArea upserts an area together with its direct children.
 */
using System;
using System.Collections.Generic;

namespace ObviRex.Data.DAOS
{
    /// <summary>
    /// 行政区域
    /// </summary>
    public class DistrictAreaDAO : ObviRex.Data.DAOS.DAO
    {
        protected override string InitScriptFileName => "districtArea.txt";
        public DistrictAreaDAO(Database p_db, int p_userid) : base(p_db, p_userid)
        {

        }
        public DistrictAreaInfo[] GetLevel(DistrictAreaLevel level)
        {
            // The enum is cast to its int value and formatted straight into the SQL text, so no
            // parameters are passed.
            var sql_txt = string.Format("SELECT * FROM `Data_districtarea` WHERE `level`={0};", (int)level);
            return db.ExecuteArray<DistrictAreaInfo>(sql_txt);
        }
        public string[] GetFullName(string areaCode)
        {
            List<string> list = new List<string>();
            // Walks from the given area up through parentCode. An unknown code ends the loop and
            // keeps the names already found, so an unknown starting code gives an empty array.
            while (true)
            {
                DistrictAreaInfo area = GetArea(areaCode);
                if (area == null)
                    break;
                list.Add(area.areaName);
                areaCode = area.parentCode;
                if (string.IsNullOrEmpty(areaCode))
                    break;
            }
            // Names are gathered child first, so reversing puts the root first: county, city,
            // province becomes province, city, county.
            list.Reverse();
            return list.ToArray();
        }
        public DistrictAreaInfo GetArea(string areaCode)
        {
            string sql_txt = "SELECT * FROM `Data_districtarea` WHERE `areaCode`=@areaCode;";
            return db.ExecuteObject<DistrictAreaInfo>(sql_txt, new { areaCode });
        }
        /// <summary>
        /// 获取子区域
        /// </summary>
        /// <param name="parentCode">父区域代码</param>
        /// <returns></returns>
        public DistrictAreaInfo[] GetChildren(string parentCode)
        {
            string sql_txt = @"SELECT * FROM `Data_districtarea` WHERE `parentCode`=@parentCode;";
            return db.ExecuteArray<DistrictAreaInfo>(sql_txt, new { parentCode });
        }

        public void UpdateDistrictArea(DistrictAreaInfo area, IEnumerable<DistrictAreaInfo> children)
        {
            // Upserts the area and stamps updateTime with NOW(). On a duplicate key the update
            // list leaves parentCode out, so an existing area keeps its parent.
            var sql_txt = "INSERT INTO `Data_districtarea`(`areaCode`,`areaName`,`level`,`cityCode`,`center`,`parentCode`,`updateTime`)VALUES(@areaCode,@areaName,@level,@cityCode,@center,@parentCode,NOW())\r\nON DUPLICATE KEY UPDATE `areaCode`= VALUES(`areaCode`),`areaName`= VALUES(`areaName`),`level`= VALUES(`level`),`cityCode`= VALUES(`cityCode`),`center`= VALUES(`center`),`updateTime`=VALUES(`updateTime`); ";
            db.ExecuteNonQuery(sql_txt, area);
            if (children != null)
                foreach (var child in children)
                {
                    // Writes the parent link onto the caller's objects, which are then bound as
                    // parameters.
                    child.parentCode = area.areaCode;
                    // Children are inserted with a fixed literal updateTime. Their duplicate-key
                    // update includes parentCode but omits updateTime, so an existing child is
                    // moved under this area without its time changing.
                    sql_txt = "INSERT INTO `Data_districtarea`(`areaCode`,`areaName`,`level`,`cityCode`,`center`,`parentCode`,`updateTime`)VALUES(@areaCode,@areaName,@level,@cityCode,@center,@parentCode,'1990-01-01')\r\nON DUPLICATE KEY UPDATE `areaCode`=VALUES(`areaCode`),`areaName`=VALUES(`areaName`),`level`=VALUES(`level`),`cityCode`=VALUES(`cityCode`),`center`=VALUES(`center`),`parentCode`=VALUES(`parentCode`);";
                    db.ExecuteNonQuery(sql_txt, child);
                }
        }

        public string GetParentCode(string code)
        {
            var sql_txt = "SELECT `parentCode` FROM `Data_districtarea` WHERE `areaCode`=@code";
            return db.ExecuteString(sql_txt, new { code });
        }
    }
    public class DistrictAreaInfo
    {
        public string areaCode { get; set; }
        public string parentCode { get; set; }
        public string areaName { get; set; }
        /// <summary>
        /// Defaults to None until the mapper or the caller sets it.
        /// </summary>
        public DistrictAreaLevel level { get; set; } = DistrictAreaLevel.None;
        public string cityCode { get; set; }
        public string center { get; set; }
        public DateTime updateTime { get; set; }
    }
}
