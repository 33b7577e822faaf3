/*
 * Builds the ordered list of app menus for a user by running an embedded SQL resource with the
 * username as a parameter. If any returned row carries a menu ID, those IDs are returned in row
 * order. Otherwise menus are chosen from enum attributes that match the license types and the
 * user's distinct user types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;
using static ELDANOR.Common.App;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Controllers.App
{
    public class Menu
    {
        public static List<MenuType> GetMenuOrder(DbConnection localSqlConnection, string username, LicenseManager license)
        {
            var query = Helper.LoadResourceAsString("App.GetAppMenuOrder.sql");

            var command = localSqlConnection.CreateCommand();
            command.CommandText = query;
            command.Parameters.Add(new SqlParameter { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            var dataSet = SqlHandler.FillDataSet(command);
            var menuList = new List<MenuType>();
            var userTypes = new List<UserTypes>();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // Every row must carry a UserTypes_ID, because unboxing DBNull to the enum throws.
                userTypes.Add((UserTypes)row["UserTypes_ID"]);
                if (row["AppMenus_ID"] != DBNull.Value) menuList.Add((MenuType)row["AppMenus_ID"]);
            }

            if (menuList.Count != 0)
            {
                // Distinct keeps the first occurrence of each ID, so rows 3, 1, 3 give the order
                // 3, 1.
                return menuList.Distinct().ToList();
            }
            else
            {
                userTypes = userTypes.Distinct().ToList(); // Take unique userTypes
                return EnumHelper.GetEnumsBasedOnAttributes(typeof(MenuType), license.LicenseTypesList, userTypes).Cast<MenuType>().ToList();
            }
        }
    }
}
