/*
 * Stores and queries a local SQLite database of barcode master rows, scan headers, the scanned
 * line items under each header, and user-defined extra columns. A lazily built singleton opens one
 * static async connection and creates the tables and indexes; most methods then run SQL through
 * that shared connection. The bulk writes (column reordering, line-item deletes, master upserts)
 * open their own synchronous connection to the same file and run a loop or one statement inside a
 * transaction. Deletion is mostly soft: an IsUse column, read as 'Y' when NULL, filters the
 * listing and count queries, and team-sharing settings choose which headers a query can see. Many
 * methods catch errors, log them and return -1, 0 or a default model instead of throwing.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SQLite;
using SQLitePCL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BarcodeScanner.Data
{
    public class BarcodeDatabase
    {
        /// <summary>
        /// The factory runs once, on the first await, and every later await gets the same object.
        /// The constructor must run first because it assigns the static Database that the
        /// CreateTableAsync calls use. The tables and indexes are created only here, so the other
        /// methods expect Instance to have been awaited before they are called.
        /// </summary>
        public static readonly AsyncLazy<BarcodeDatabase> Instance = new AsyncLazy<BarcodeDatabase>(async () =>
        {
            var instance = new BarcodeDatabase();

            await Database.CreateTableAsync<BarcodeHeaderModel>();
            await Database.CreateTableAsync<BarcodeItemsModel>();
            await Database.CreateTableAsync<BarcodeModel>();
            await Database.CreateTableAsync<BarcodeAddColumnModel>();
            // Runs after all four tables exist, because each index names one of those tables.
            instance.CreateIndex();

            return instance;
        });

        /// <summary>
        /// Shared by every instance and every method that does not open its own connection. Each
        /// time the constructor runs it replaces this field, so a second BarcodeDatabase swaps the
        /// connection under all existing instances.
        /// </summary>
        static SQLiteAsyncConnection Database;

        public BarcodeDatabase()
        {
            try
            {
                // The third argument makes sqlite-net store DateTime values as ticks. If opening
                // throws, the message is logged and the field keeps its previous value, which is
                // null on the first run.
                Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public async Task BackupAsync(string backupPath)
        {
            try
            {
                // Writes a copy of the open database to backupPath. Failures are only logged, so
                // the caller gets a completed task whether or not the copy was made.
                await Database.BackupAsync(backupPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
                
        public async Task<IList<T>> GetDataAsync<T>() where T : class, new()
        {
            // The table name comes from the type's class name, so this only works for types whose
            // table is named after the class and which have an Id column.
            return await Database.QueryAsync<T>($"SELECT * FROM {typeof(T).Name} ORDER BY Id;");
        }

        public Task<List<BarcodeAddColumnDto>> GetBarcodeColumnAsync()
        {
            // Reads the column definitions into DTOs by column name. Ordering by RowNumber then Id
            // matches the sequence that UpdateBarcodeAddColumnModel writes, with Id breaking ties
            // between rows that share a RowNumber.
            return Database.QueryAsync<BarcodeAddColumnDto>("SELECT * FROM [BarcodeAddColumnModel] ORDER BY RowNumber, Id");
        }

        public async Task<int> GetBarcodeScanCountAsync()
        {
            int scanCount = 0;

            // Counts line items in every header whose IsUse is NULL or 'Y'. The continuation
            // copies the result into scanCount, and awaiting the continuation guarantees the copy
            // happens before the return. A failed query surfaces when t.Result is read inside the
            // continuation.
            await Database.ExecuteScalarAsync<int>("SELECT COUNT(A.ID) FROM [BarcodeItemsModel] A WHERE CASE WHEN A.IsUse IS NULL THEN 'Y' ELSE A.IsUse END = 'Y' ")
                .ContinueWith((t) => { scanCount = t.Result; });
            return scanCount;
        }

        public async Task<BarcodeModel> GetBarcodeAsync(string barcode)
        {
            BarcodeModel item = new BarcodeModel();
            // IFNULL gives rows without alternate data an AlterBarcode of '' and an AlterQty of 0
            // instead of NULL.
            string sql = $@"
                            SELECT
                                ID
                            ,	Barcode
                            ,	BarcodeName
                            ,   Category
                            ,   Location
                            ,   Comment
                            ,   AddInfo
                            ,   IFNULL(AlterBarcode, '') AS AlterBarcode
                            ,   IFNULL(AlterQty, 0) AS AlterQty
                            FROM
                                [BarcodeModel]
                            WHERE Barcode = ?
                            ;";
            try
            {
                // When no row has this barcode the query result replaces the default model, so the
                // caller receives null. The empty default model is returned only when the query
                // throws.
                item = await Database.FindWithQueryAsync<BarcodeModel>(sql, barcode);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return item;
        }

        public async Task<int> GetBarcodeColumnCountAsync()
        {
            int rowCount = 0;
            // Counts every column-definition row. Unlike the line-item counts, there is no IsUse
            // filter here.
            string sql = "SELECT COUNT(*) AS CNT FROM BarcodeAddColumnModel";

            try
            {
                rowCount = await Database.ExecuteScalarAsync<int>(sql);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return rowCount;
        }

        public async Task<BarcodeAddColumnModel> GetBarcodeColumnTypeAsync(string columnName)
        {
            BarcodeAddColumnModel model = new BarcodeAddColumnModel();
            // Only ID, ColumnName and ColumnType are selected, so RowNumber keeps its default
            // value in the result. If several rows share the name, the first row returned is used.
            // If none match, the result is null.
            string sql = "SELECT ID, ColumnName, ColumnType FROM BarcodeAddColumnModel  WHERE ColumnName = ?";

            try
            {
                model = await Database.FindWithQueryAsync<BarcodeAddColumnModel>(sql, columnName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return model;
        }

        /// <summary>
        /// Rewrites the stored definitions in the list's order and numbers them 1, 2, 3 and so on.
        /// For example, a list holding ID 5 then ID 2 gives ID 5 RowNumber 1 and ID 2 RowNumber 2.
        /// Returns the total number of rows updated, or -1 if any statement throws.
        /// </summary>
        public int UpdateBarcodeAddColumnModel(IList<BarcodeAddColumnDto> items)
        {
            int rowResult = 0;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath))
                {
                    // When a statement throws, Commit is never reached and the connection is
                    // disposed with the transaction still open, so none of the updates in the
                    // batch persist.
                    conn.BeginTransaction();

                    // One command is reused for the whole loop; every parameter is bound again on
                    // each pass, so no value carries over from the previous item.
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.CommandText = @"UPDATE BarcodeAddColumnModel 
                                        SET
                                           ColumnName = @ColumnName, 
                                           ColumnType = @ColumnType, 
                                           RowNumber  = @RowNumber
                                        WHERE ID = @ID
                                        ";

                    int AffectedRows = 0;
                    // Counts list positions, not matched rows: an item whose ID matches nothing
                    // still uses up a number.
                    int rowNumber = 1;
                    foreach (BarcodeAddColumnDto item in items)
                    {
                        cmd.Bind("@ColumnName", item.ColumnName);
                        cmd.Bind("@ColumnType", item.ColumnType);
                        cmd.Bind("@RowNumber", rowNumber);
                        cmd.Bind("@ID", item.ID);

                        AffectedRows = cmd.ExecuteNonQuery();
                        // An ID with no row adds 0, so the total can be smaller than the list
                        // length.
                        rowResult += AffectedRows;
                        AffectedRows = 0;
                        rowNumber++;
                    }

                    conn.Commit();
                }
            }
            catch (Exception) { rowResult = -1; }

            return rowResult;
        }

        public async Task<BarcodeAddColumnModel> GetBarcodeColumnTypeAsync(int id)
        {
            BarcodeAddColumnModel model = new BarcodeAddColumnModel();
            // Unlike the name-based overload, this one also selects RowNumber. It returns null
            // when the ID does not exist.
            string sql = " SELECT ID, ColumnName, ColumnType, RowNumber FROM [BarcodeAddColumnModel] WHERE ID = ?";

            try
            {
                model = await Database.FindWithQueryAsync<BarcodeAddColumnModel>(sql, id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return model;
        }

        public async Task<int> ExecuteScalarRowCountAsync<T>(int key) where T : class, new()
        {
            int rowCount = 0;
            // Counts the live lines of one header, where IsUse is NULL or 'Y'. The key is an int
            // and is inserted into the SQL text directly, and the table name is taken from T, so
            // T's table must have ID, HeaderID and IsUse columns.
            await Database.ExecuteScalarAsync<int>($"SELECT COUNT(ID) AS ROWCOUNT FROM {typeof(T).Name} WHERE HeaderID = {key} AND IFNULL(IsUse, 'Y') = 'Y' ")
                              .ContinueWith((t) => { rowCount = t.Result; });
            return rowCount;
        }

        public async Task<int> ExecuteScalarScanRowCountAsync<T>(int key) where T : class, new()
        {
            int scanRowCount = 0;
            // Counts only live lines that also have a non-empty ScanDate. For example, a header
            // with 10 live lines, 4 of which have a ScanDate, gives 4.
            await Database.ExecuteScalarAsync<int>($"SELECT COUNT(ID) AS ROWCOUNT FROM {typeof(T).Name} WHERE HeaderID = {key} AND IFNULL(ScanDate, '') <> '' AND IFNULL(IsUse, 'Y') = 'Y' ")
                              .ContinueWith((t) => { scanRowCount = t.Result; });
            return scanRowCount;
        }

        /// <summary>
        /// Returns one row per live line item, together with its header title, for headers whose
        /// HeaderDate lies between the two bounds, inclusive. The comparison uses the stored
        /// values, so the bounds must be in the same form as HeaderDate.
        /// </summary>
        public async Task<List<BarcodeScanListModel>> GetDataBarcodeScanListAsync(string dateFrom, string dateTo)
        {
            string sql = @"
                            SELECT
                                A.Title,
                                B.Barcode,
                                B.BarcodeName,
                                B.OrderQty,
                                B.InstructQty,
                                B.Location,
                                B.ExpiryDate,
                                B.Comment,
                                B.ScanDate,
                                B.ModifyDate,
                                B.AddInfo
                            FROM
                                BarcodeHeaderModel A
                                INNER JOIN  BarcodeItemsModel B ON (A.ID = B.HeaderId)
                            WHERE A.HeaderDate BETWEEN ? AND ?
                            AND CASE WHEN A.Team IS NULL THEN '' ELSE A.Team END = ?
                            AND CASE WHEN A.IsUse IS NULL THEN 'Y' ELSE A.IsUse END = 'Y'             
                            AND CASE WHEN B.IsUse IS NULL THEN 'Y' ELSE B.IsUse END = 'Y'                            
                            ORDER BY A.ID, B.ID
                            ";

            // The team is used only when team mode, team membership and data sharing are all on.
            // Otherwise "" is passed, which matches only headers whose Team is NULL or empty, so
            // team-tagged headers are hidden.
            string team = Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare ? Settings.Team : "";

            // Null bounds become "", which makes BETWEEN match only empty or equal HeaderDate
            // values.
            return await Database.QueryAsync<BarcodeScanListModel>(sql, dateFrom ?? "", dateTo ?? "", team ?? "");
        }

        /// <summary>
        /// Builds one summary row per header, with ItemCount counting that header's live lines. The
        /// LEFT JOIN keeps headers that have no lines; their B.IsUse reads as 'Y' and their
        /// ItemCount is 0. A header whose only lines all have IsUse 'N' loses every joined row in
        /// the WHERE clause and is left out of the list. MAX just picks the header's own values,
        /// because every row in a group comes from the same header.
        /// </summary>
        public async Task<IList<T>> GetDataMainListAsync<T>(string dateFrom, string dateTo, string _isTeamMemberSeparation = "N") where T : class, new()
        {
            string sql = string.Empty;
            string team = Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare ? Settings.Team : "";
            object[] args;
            // Team admins, and callers who do not ask for separation, see every header for the
            // team. Otherwise the second query also limits headers to the current team user.
            if (Settings.IsTeamAdmin || _isTeamMemberSeparation == "N")
            {
                sql = @"
                            SELECT 
                                A.ID, 
                                MAX(A.HeaderDate) AS HeaderDate, 
                                MAX(A.CreateDate) AS CreateDate,
                                MAX(A.Title) AS Title, 
                                COUNT(B.ID) AS ItemCount,
                                MAX(A.IsInspection) AS IsInspection,
                                MAX(CASE WHEN A.Team IS NULL THEN '' ELSE A.Team END) AS Team,
                                MAX(CASE WHEN A.ServerHeaderID IS NULL THEN -1 ELSE A.ServerHeaderID END) AS ServerHeaderID
                            FROM BarcodeHeaderModel A LEFT OUTER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId) 
                            WHERE A.HeaderDate BETWEEN ? AND ?
                            AND CASE WHEN A.Team IS NULL THEN '' ELSE A.Team END = ?
                            AND CASE WHEN A.IsUse IS NULL THEN 'Y' ELSE A.IsUse END = 'Y'
                            AND CASE WHEN B.IsUse IS NULL THEN 'Y' ELSE B.IsUse END = 'Y'
                            GROUP BY A.ID 
                            ORDER BY A.ID
                        ";
                args = new object[] { dateFrom ?? "", dateTo ?? "", team ?? "" };
            }
            else
            {
                sql = @"
                            SELECT 
                                A.ID, 
                                MAX(A.HeaderDate) AS HeaderDate, 
                                MAX(A.CreateDate) AS CreateDate,
                                MAX(A.Title) AS Title, 
                                COUNT(B.ID) AS ItemCount,
                                MAX(A.IsInspection) AS IsInspection,
                                MAX(CASE WHEN A.Team IS NULL THEN '' ELSE A.Team END) AS Team,
                                MAX(CASE WHEN A.ServerHeaderID IS NULL THEN -1 ELSE A.ServerHeaderID END) AS ServerHeaderID
                            FROM BarcodeHeaderModel A LEFT OUTER JOIN BarcodeItemsModel B ON (A.ID = B.HeaderId) 
                            WHERE A.HeaderDate BETWEEN ? AND ?
                            AND CASE WHEN A.Team IS NULL THEN '' ELSE A.Team END = ?
                            AND CASE WHEN A.User IS NULL THEN '' ELSE A.User END = ?
                            AND CASE WHEN A.IsUse IS NULL THEN 'Y' ELSE A.IsUse END = 'Y'
                            AND CASE WHEN B.IsUse IS NULL THEN 'Y' ELSE B.IsUse END = 'Y'
                            GROUP BY A.ID 
                            ORDER BY A.ID
                        ";
                // The four arguments follow the order of the placeholders: the two date bounds,
                // then the team, then the user name.
                args = new object[] { dateFrom ?? "", dateTo ?? "", team ?? "", Settings.TeamUserName ?? "" };
            }

            return await Database.QueryAsync<T>(sql, args);
        }

        public async Task<IList<T>> GetDataLineItemAsync<T>(int key) where T : class, new()
        {
            // The two queries differ only in ORDER BY. When new barcodes are placed first, the
            // highest ID, which is the most recently inserted line, comes first. Both queries skip
            // soft-deleted lines and replace NULLs with '', -1 or 'Y' so the model properties get
            // defined values.
            if (Settings.NewBarcodePosition == (int)InsertPosition.First)
            {
                return await Database.QueryAsync<T>($@"SELECT  
                           HeaderID,
                           Barcode,
                           BarcodeName,
                           OrderQty,
                           ScanDate,
                           Location,
                           ExpiryDate,
                           Comment,
                           InstructQty,
                           ModifyDate,
                           CASE WHEN AddInfo IS NULL THEN '' ELSE AddInfo END AS AddInfo,
                           CASE WHEN Team IS NULL THEN '' ELSE Team END AS Team,
                           CASE WHEN ServerHeaderID IS NULL THEN -1 ELSE ServerHeaderID END AS ServerHeaderID,
                           CASE WHEN ServerLineID IS NULL THEN -1 ELSE ServerLineID END AS ServerLineID,
                           Guid,
                           CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END AS IsUse,
                           ID
                        FROM {typeof(T).Name} 
                        WHERE HeaderId = {key} 
                        AND CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END = 'Y'
                        ORDER BY ID DESC;");
            }
            else
            {
                return await Database.QueryAsync<T>($@"SELECT  
                           HeaderID,
                           Barcode,
                           BarcodeName,
                           OrderQty,
                           ScanDate,
                           Location,
                           ExpiryDate,
                           Comment,
                           InstructQty,
                           ModifyDate,
                           CASE WHEN AddInfo IS NULL THEN '' ELSE AddInfo END AS AddInfo,
                           CASE WHEN Team IS NULL THEN '' ELSE Team END AS Team,
                           CASE WHEN ServerHeaderID IS NULL THEN -1 ELSE ServerHeaderID END AS ServerHeaderID,
                           CASE WHEN ServerLineID IS NULL THEN -1 ELSE ServerLineID END AS ServerLineID,
                           Guid,
                           CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END AS IsUse,
                           ID
                        FROM {typeof(T).Name} 
                        WHERE HeaderId = {key} 
                        AND CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END = 'Y'
                        ORDER BY ID;");
            }
        }

        public async Task<IList<T>> GetAllDataLineItemAsync<T>(int key) where T : class, new()
        {
            // Unlike GetDataLineItemAsync, this returns soft-deleted lines too and adds IsChange,
            // which is 'N' when NULL. It is always in ascending ID order.
            return await Database.QueryAsync<T>($@"SELECT  
                        HeaderID,
                        Barcode,
                        BarcodeName,
                        OrderQty,
                        ScanDate,
                        Location,
                        ExpiryDate,
                        Comment,
                        InstructQty,
                        ModifyDate,
                        CASE WHEN AddInfo IS NULL THEN '' ELSE AddInfo END AS AddInfo,
                        CASE WHEN Team IS NULL THEN '' ELSE Team END AS Team,
                        CASE WHEN ServerHeaderID IS NULL THEN -1 ELSE ServerHeaderID END AS ServerHeaderID,
                        CASE WHEN ServerLineID IS NULL THEN -1 ELSE ServerLineID END AS ServerLineID,
                        Guid,
                        CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END AS IsUse,
                        ID,
                        IFNULL(IsChange, 'N') AS IsChange
                    FROM {typeof(T).Name} 
                    WHERE HeaderId = {key} 
                    ORDER BY ID;");
        }

        public async Task<int> ExecuteDeleteSubTableAsync<T>(int key) where T : class, new()
        {
            try
            {
                // Physically removes every line of the header, whatever its IsUse value. The
                // result is the number of rows deleted, 0 when there were none, or -1 when the
                // statement throws.
                int rows = await Database.ExecuteAsync($"DELETE FROM {typeof(T).Name} WHERE HeaderId = {key};");
                if (rows > 0)
                    return rows;
                else
                    return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<int> ExecuteVacuum()
        {
            // Rebuilds the database file to reclaim free pages. SQLite refuses VACUUM inside an
            // open transaction.
            return await Database.ExecuteAsync($"VACUUM");
        }

        public Task<T> GetDataAsync<T>(int id) where T : class, new()
        {
            // Looks up the row by primary key. sqlite-net's Get throws when no row exists, where
            // the FindWithQuery-based methods here return null instead.
            return Database.GetAsync<T>(id);
        }

        public async Task<List<BarcodeModel>> GetBarcodeListAsync(string barcode)
        {
            // The single argument is bound to ?1 and reused in both conditions. For a non-empty
            // search such as "12", the pattern becomes '%12%', which matches anywhere in the
            // barcode or the name. For "", each column is compared with itself, so every row whose
            // Barcode or BarcodeName is non-null is listed.
            string sql = @"
                            SELECT
                                ID,
                                Barcode,
                                BarcodeName
                            FROM
                                BarcodeModel 
                            WHERE Barcode LIKE CASE WHEN ?1 = NULL OR ?1 = '' THEN Barcode ELSE '%' || ?1 || '%' END
                            OR BarcodeName LIKE CASE WHEN ?1 = NULL OR ?1 = '' THEN BarcodeName ELSE '%' || ?1 || '%' END
                            ";

            // Null is turned into "", so a null search takes the match-everything branch.
            return await Database.QueryAsync<BarcodeModel>(sql, barcode ?? "");
        }

        /// <summary>
        /// 부모(Header) 데이터를 Insert 또는 Update 처리하고 Insert 되는 경우 부모 ID 값을 반환<br/>
        /// </summary>
        public async Task<int> SaveUpdateAsync<T>(T item)
        {
            int rowResult = -1;

            // Updates by primary key first. sqlite-net returns 0 when no row has that key, and
            // that result is what decides to insert.
            rowResult = await Database.UpdateAsync(item, typeof(T));

            if (rowResult == 0)
            {
                rowResult = await Database.InsertAsync(item, typeof(T));
                if (rowResult > 0)
                {
                    return ((BaseModel)(object)item).ID;
                }
            }
            else
            {
                // -2 marks an update, so callers can tell it apart from a new positive ID or a 0
                // insert result.
                rowResult = -2;
            }

            return rowResult;
        }

        public async Task<string> SaveItemAsync<T>(T item)
        {
            // Upserts the same way as SaveUpdateAsync but reports nothing: the empty string is
            // returned whether the row was updated or inserted. Exceptions are not caught.
            int rows = await Database.UpdateAsync(item, typeof(T));

            if (rows == 0)
                await Database.InsertAsync(item, typeof(T));

            return string.Empty;
        }

        public Task<int> InsertAllAsync<T>(IEnumerable<T> item)
        {
            // Inserts the items using T's mapping and returns the number of rows inserted.
            return Database.InsertAllAsync(item, typeof(T));
        }

        public Task<int> UpdateAllAsync<T>(IEnumerable<T> item)
        {
            // No type is passed, so the table mapping comes from the items' runtime type.
            return Database.UpdateAllAsync(item);
        }

        public Task<int> UpdateAsync<T>(T item)
        {
            // The catch only sees exceptions thrown while the call is being started. A failure
            // inside the returned task reaches whoever awaits it, not this handler.
            try
            {
                return Database.UpdateAsync(item, typeof(T));
            }
            catch (Exception)
            {
                return Task.FromResult(-1);
            }
        }

        public async Task<int> InsertAsync<T>(T item)
        {
            try
            {
                // Returns the key that the insert wrote back into the item, 0 if no row was
                // inserted, or -1 when the insert throws. T must derive from BaseModel for the
                // cast.
                int rowResult = await Database.InsertAsync(item, typeof(T));
                if (rowResult > 0)
                {
                    return ((BaseModel)(object)item).ID;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        public async Task<int> DeleteAllAsync<T>()
        {
            // Removes every row from T's table and returns how many rows went.
            return await Database.DeleteAllAsync<T>();
        }

        public async Task<int> DeleteAsync<T>(int id)
        {
            return await Database.DeleteAsync<T>(id);
        }

        public async Task<int> UpdateBarcodeHeaderAsync(int id)
        {
            try
            {
                // Soft-deletes the header only. Its line items keep their IsUse value, but the
                // header queries above stop returning this header.
                string sql = $@"
                            UPDATE BarcodeHeaderModel
                            SET IsUse = 'N'
                            WHERE ID = ?						
                            ";

                int rowResult = await Database.ExecuteAsync(sql, id);
                if (rowResult > 0)
                    return rowResult;
                else
                    return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Runs synchronously on its own connection. A row is affected only when ID, HeaderID and
        /// Barcode all match the item. Returns the number of rows affected, or -1 if any statement
        /// fails; in that case the commit is skipped, so no row in the batch changes.
        /// </summary>
        public int DeleteLineItemAsync(List<ProductListItem> lstLineItem)
        {
            int rowCount = 0;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath))
                {
                    conn.BeginTransaction();

                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    // Uses the same three settings as the team filter in the list queries. In
                    // shared team mode lines are marked IsUse 'N' and stay in the table; otherwise
                    // they are deleted outright.
                    if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
                    {
                        cmd.CommandText = @"
                                UPDATE BarcodeItemsModel
                                   SET IsUse = 'N'
                                 WHERE ID = @ID 
                                 AND HeaderID = @HeaderID 
                                 AND Barcode = @Barcode;
                            ";
                    }
                    else
                    {
                        cmd.CommandText = "DELETE FROM BarcodeItemsModel WHERE ID = @ID AND HeaderID = @HeaderID AND Barcode = @Barcode;";
                    }


                    int AffectedRows = 0;
                    foreach (ProductListItem item in lstLineItem)
                    {
                        cmd.Bind("@ID", item.ID);
                        cmd.Bind("@HeaderID", item.HeaderID);
                        cmd.Bind("@Barcode", item.Barcode);

                        AffectedRows = cmd.ExecuteNonQuery();
                        rowCount += AffectedRows;
                        AffectedRows = 0;
                    }

                    conn.Commit();
                }

                return rowCount;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        public async Task<BarcodeHeaderModel> GetTeamBarcodeHeaderAsync(string team, int serverHeaderID)
        {
            BarcodeHeaderModel item = new BarcodeHeaderModel();
            // Finds the local header that mirrors a server header for a team. Team = ? never
            // matches a NULL Team, so headers that were never tagged with a team cannot be found
            // here. Returns null when nothing matches, or the empty model when the query throws.
            string sql = $@"
                            SELECT Title,
                               HeaderDate,
                               ItemCount,
                               CreateDate,
                               GroupName,
                               IsInspection,
                               ScanCount,
                               ID,
                               CASE WHEN Team IS NULL THEN '' ELSE Team END AS Team,
                               CASE WHEN ServerHeaderID IS NULL THEN -1 ELSE ServerHeaderID END AS ServerHeaderID,
                               CASE WHEN IsUse IS NULL THEN 'Y' ELSE IsUse END AS IsUse
                            FROM
                                [BarcodeHeaderModel]
                            WHERE Team = ?
                            AND ServerHeaderID = ?
                            ";
            try
            {
                item = await Database.FindWithQueryAsync<BarcodeHeaderModel>(sql, new object[] { team, serverHeaderID });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return item;
        }

        public async Task<int> DelTeamBarcodeHeaderAsync(string team, int serverHeaderID)
        {
            try
            {
                // Soft-deletes every local header that has this team and server header ID, and
                // returns how many were marked, 0, or -1 on error.
                string sql = $@"
                            UPDATE BarcodeHeaderModel
                            SET IsUse = 'N'
                            WHERE Team = ?
                            AND ServerHeaderID = ?
                            ";

                int rowResult = await Database.ExecuteAsync(sql, new object[] { team, serverHeaderID });
                if (rowResult > 0)
                    return rowResult;
                else
                    return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Always deletes physically, even in team mode. Every item is matched against the headerID
        /// argument rather than its own HeaderID, together with its Barcode, Team, ServerLineID and
        /// ServerHeaderID. A column stored as NULL never equals a bound value, so such lines are
        /// not deleted. Returns the number deleted, or -1 with nothing committed.
        /// </summary>
        public int DelTeamLineItemAsync(List<BarcodeItemsModel> lstLineItem, int headerID)
        {
            int rowCount = 0;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath))
                {
                    conn.BeginTransaction();

                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.CommandText = @"DELETE FROM BarcodeItemsModel 
                                        WHERE HeaderID = @HeaderID 
                                        AND Barcode = @Barcode
                                        AND Team = @Team 
                                        AND ServerLineID = @ServerLineID
                                        AND ServerHeaderID = @ServerHeaderID
                                        ";

                    int AffectedRows = 0;
                    foreach (BarcodeItemsModel item in lstLineItem)
                    {
                        cmd.Bind("@HeaderID", headerID);
                        cmd.Bind("@Barcode", item.Barcode);
                        cmd.Bind("@Team", item.Team);
                        cmd.Bind("@ServerLineID", item.ServerLineID);
                        cmd.Bind("@ServerHeaderID", item.ServerHeaderID);

                        AffectedRows = cmd.ExecuteNonQuery();
                        rowCount += AffectedRows;
                        AffectedRows = 0;
                    }

                    conn.Commit();
                }

                return rowCount;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Upserts the whole list in one statement. The list is serialized to a JSON array,
        /// json_each turns each element into a row, and -&gt;&gt; reads each property as an SQL
        /// value. The keys are the model's property names as written by Newtonsoft's default
        /// serialization. ON CONFLICT(Barcode) needs a unique index or key on Barcode, and it
        /// overwrites every listed column of an existing barcode with the incoming values.
        /// </summary>
        public int SaveBarcodeMasterTvpAsync(List<BarcodeModel> lstBarcode)
        {
            int rowResult = 0;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath))
                {
                    conn.BeginTransaction();

                    try
                    {
                        SQLiteCommand cmd = new SQLiteCommand(conn);
                        // The WHERE true clause is required by SQLite syntax: without it, an
                        // upsert whose rows come from a SELECT cannot be parsed unambiguously.
                        cmd.CommandText = @"
                                    WITH data AS (SELECT 
                    					value ->> 'Barcode' as Barcode, 
                    					value ->> 'BarcodeName' as BarcodeName, 
                    					value ->> 'Category' as Category,
                    					value ->> 'Location' as Location,
                    					value ->> 'Comment' as Comment,
                    					value ->> 'AddInfo' as AddInfo,
                                		value ->> 'AlterBarcode' as AlterBarcode,
                                        value ->> 'AlterQty' as AlterQty
                    				FROM json_each(@json_data) )
                                    INSERT INTO BarcodeModel (Barcode, BarcodeName, Category, Location, Comment, AddInfo, AlterBarcode, AlterQty)
                                    SELECT 
                    		                data.Barcode, 
                    		                data.BarcodeName,
                    		                data.Category,
                    		                data.Location,
                    		                data.Comment,
                    		                data.AddInfo,
                                            data.AlterBarcode,
                                            data.AlterQty
                                    FROM data
                                    WHERE true
                                    ON CONFLICT(Barcode) 
                                    DO UPDATE SET 
                                        BarcodeName = excluded.BarcodeName,
                                        Category = excluded.Category,
                                        Location = excluded.Location,
                                        Comment = excluded.Comment,
                                        AddInfo = excluded.AddInfo,
                                        AlterBarcode = excluded.AlterBarcode,
                                        AlterQty = excluded.AlterQty
                                    ";

                        cmd.Bind("@json_data", JsonConvert.SerializeObject(lstBarcode));
                        // With a single statement, this returns the total number of rows that were
                        // inserted or updated.
                        rowResult = cmd.ExecuteNonQuery();

                        conn.Commit();
                    }
                    catch (Exception)
                    {
                        // The rollback discards the partial upsert. Rethrowing sends control to
                        // the outer handler, which logs the error and returns -1.
                        conn.Rollback();
                        throw;
                    }
                }

                return rowResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Upserts the list with Microsoft.Data.Sqlite instead of sqlite-net, running one prepared
        /// statement per item inside a single transaction. Only six columns are written, so an
        /// existing barcode keeps its AlterBarcode and AlterQty and a new barcode gets NULL for
        /// both. Returns the summed row changes, or -1 after a rollback.
        /// </summary>
        public int SaveBarcodeMaster2Async(List<BarcodeModel> lstBarcode)
        {
            int rowResult = 0;
            // Sets up the SQLitePCL native provider that Microsoft.Data.Sqlite needs before a
            // connection can open.
            Batteries_V2.Init();
            string path = Constants.DatabasePath;
            string connString = $"Data Source={path}";
            // The connection opens read-write and creates the file if it is missing. It uses a
            // shared cache and pooling, and waits up to 180 seconds on a locked database.
            connString = new SqliteConnectionStringBuilder(connString)
            {
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Shared,
                DefaultTimeout = 180,
                Pooling = true
            }.ToString();

            try
            {
                using (SqliteConnection conn = new SqliteConnection(connString))
                {
                    conn.Open();

                    using (SqliteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            var cmd = conn.CreateCommand();
                            cmd.Connection = conn;
                            cmd.Transaction = transaction;
                            // A CommandTimeout of 0 means no time limit for each statement.
                            cmd.CommandTimeout = 0;
                            cmd.CommandText = @"
                                INSERT INTO BarcodeModel (Barcode, BarcodeName, Category, Location, Comment, AddInfo)
                                VALUES($Barcode, $BarcodeName, $Category, $Location, $Comment, $AddInfo)
                                ON CONFLICT(Barcode) DO 
                                UPDATE SET 
                                    BarcodeName = excluded.BarcodeName,
                                    Category = excluded.Category,
                                    Location = excluded.Location,
                                    Comment = excluded.Comment,
                                    AddInfo = excluded.AddInfo
                        ";

                            cmd.Parameters.Add("$Barcode", SqliteType.Text);
                            cmd.Parameters.Add("$BarcodeName", SqliteType.Text);
                            cmd.Parameters.Add("$Category", SqliteType.Text);
                            cmd.Parameters.Add("$Location", SqliteType.Text);
                            cmd.Parameters.Add("$Comment", SqliteType.Text);
                            cmd.Parameters.Add("$AddInfo", SqliteType.Text);

                            int AffectedRows = 0;
                            // The statement is prepared once and then run with fresh parameter
                            // values for each item, so the parameter positions 0 to 5 must stay in
                            // the order they were added.
                            cmd.Prepare();
                            foreach (BarcodeModel item in lstBarcode)
                            {

                                cmd.Parameters[0].Value = item.Barcode;
                                cmd.Parameters[1].Value = item.BarcodeName;
                                cmd.Parameters[2].Value = item.Category;
                                cmd.Parameters[3].Value = item.Location;
                                cmd.Parameters[4].Value = item.Comment;
                                cmd.Parameters[5].Value = item.AddInfo;

                                AffectedRows = cmd.ExecuteNonQuery();
                                rowResult += AffectedRows;
                                AffectedRows = 0;
                            }

                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

                return rowResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        private void CreateIndex()
        {
            // The HeaderDate index serves the BETWEEN filters, and the ServerHeaderID plus Team
            // index serves the team header lookups.
            Database.CreateIndexAsync("BarcodeHeaderModel", new string[] { "HeaderDate" });
            Database.CreateIndexAsync("BarcodeHeaderModel", new string[] { "ServerHeaderID", "Team" });
            Database.CreateIndexAsync("BarcodeModel", new string[] { "BarcodeName" });
        }
        public bool ColumnExists(string table, string column)
        {
            // Opens a separate synchronous connection that stores DateTime values as ticks. It
            // does not use the shared async one.
            using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath, true))
            {
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = "SELECT name FROM pragma_table_info(@table);";
                cmd.Bind("@table", table);
                List<string> columns = new List<string>(cmd.ExecuteQueryScalars<string>());

                foreach (string c in columns)
                {
                    // string.Equals is case-sensitive, so "barcode" does not match a column named
                    // "Barcode", even though SQLite column names ignore case.
                    if (column.Equals(c))
                    {
                        Console.WriteLine("OK");
                        return true;
                    }
                }
            }
            return false;
        }

        public int AlterTableAddColumn(string table, string column, string type)
        {
            int rs;
            using (SQLiteConnection conn = new SQLiteConnection(Constants.DatabasePath, true))
            {
                SQLiteCommand cmd = new SQLiteCommand(conn);
                // The table, column and type are joined into the statement text unquoted, so each
                // must already be a valid SQLite identifier or type name. Any error propagates to
                // the caller, because this method has no catch.
                cmd.CommandText = "ALTER TABLE " + table + " ADD " + column + " " + type + ";";
                rs = cmd.ExecuteNonQuery();
            }
            return rs;
        }
    }
}
