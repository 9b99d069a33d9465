/*
 * Spreads requested quantities over on-hand stock in warehouse priority order, and builds or
 * expands bill-of-materials rows through SQL batches. PDSTRALLOCATION and PDSTRALLOCATIONPROD take
 * a serialized list of material and quantity entries. They read matching PMDMAT0004 stock joined
 * to PCMFILOSALESTOWAREHOUSE and return PTRALLOCATION-shaped rows: one per location drawn from,
 * plus one ItemStatus "0" row for any unallocated quantity. PDSGENBOM rebuilds one material's
 * PMDMAT0006 rows from four BOM source tables. PDSGENBOMPROD scales the PMDMAT0006 rows of each
 * production document line and hands them to SPLITBOMPROD, which allocates and prices each
 * component the same way, shaped to PTRPRODSUPPORT. Each method creates its own database objects
 * and keeps its running quantities in locals.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Element;
using System.Configuration;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Application.Message;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {

        //Untuk Susun Stock Allocation PTR
        public IEnumerable<Dictionary<string, object>> PDSTRALLOCATION(string _params)
        {
            // Output rows for all entries in input order: each entry's location rows with
            // ItemStatus "1" come first, followed by that entry's remainder row if one is needed.
            List<Dictionary<string, object>> paramsStockAllocation = new List<Dictionary<string, object>>();
            string errMsgBacker = string.Empty;//IMPLDP13051300001 - Add BackerID 
            // dbDac serves table metadata and PMDMAT0001 lookups, while the raw stock query runs
            // through dbAccess below.
            IDatabase dbDac = DatabaseFactory.Create();

            IEnumerable<Dictionary<string, object>> _params2 = new List<Dictionary<string, object>>();
            // Each entry must carry ItemType, Material and QuantityTransaction keys, read below
            // through the indexer, so a missing key throws KeyNotFoundException.
            _params2 = Core.Web.ServiceDictionary.Instance.DeserializeDictionary(_params).ToList();

            DataConfigSection dataConfigSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            // The SolreraDataAccess section must be present, since its properties are read
            // straight after the as-cast; the parameter arrays stay empty because the query text
            // carries its values inline.
            DbAccess dbAccess = new DbAccess(dataConfigSection.DatabaseType, dataConfigSection.Server, dataConfigSection.Database, dataConfigSection.User, dataConfigSection.Password);
            DbParameter[] dbParameter = new DbParameter[0];
            DbParameter[] dbOutputParameter = new DbParameter[0];
            // Running remainder still to allocate; it is reassigned from each entry at the top of
            // the loop, so no remainder carries into the next entry.
            decimal iQty = 0;
            foreach (var x in _params2)
            {
                // Template for the remainder row: every PTRALLOCATION column starts as an empty
                // string, so the row has the full column set even where nothing below fills it.
                Dictionary<string, object> itemStockAllocation = new Dictionary<string, object>();
                IEnumerable<TableStructure> dbStructure = new List<TableStructure>();
                dbStructure = dbDac.GetTableStructure("PTRALLOCATION");
                foreach (TableStructure itemMat04 in dbStructure)
                {
                    itemStockAllocation.Add(itemMat04.FieldName, "");
                }
                StringBuilder stbMat006 = new StringBuilder();
                string sItemType = x["ItemType"].ToString();
                string sMaterialID = x["Material"].ToString();
                // Parsed with the current culture; a non-numeric quantity throws FormatException
                // and aborts the whole call, discarding rows already built.
                iQty = decimal.Parse(x["QuantityTransaction"].ToString());
                //LorroVex_extensions (10062013)
                //====================================
                List<WhereClause> lWhereclause = new List<WhereClause>();
                lWhereclause.Add(new WhereClause() { FieldName = "MaterialID", Operator = WhereClauseOperator.Equal, TargetValue = sMaterialID });
                // The material must exist in PMDMAT0001, because the first row is indexed
                // directly; its SourceType becomes IsProductionPurchase on the remainder row and
                // is looked up for every entry, whatever its ItemType.
                string SourceType = dbDac.GetData("PMDMAT0001", lWhereclause).FirstOrDefault()["SourceType"].ToString();
                //====================================
                if (sItemType != "0")
                {
                    //nothing to do
                }
                else
                {
                    
                    // Only ItemType "0" entries reach this query. It lists every location of the
                    // material with StockStatus '0001' that has a sales-to-warehouse priority,
                    // lowest priority number first, so stock is drawn in that order. Single quotes
                    // in the ID are doubled so the value stays inside its literal.
                    string sQry = @" SELECT  mat04.MaterialID ,
         mat04.CompanyID ,
         mat04.LogisticAreaID ,
         mat04.Warehouse AS WareHouse,
         mat04.Storage ,
         mat04.Bin ,
         mat04.Qty AS StockAllocation ,
         '1' AS ItemStatus ,
         CONVERT(DECIMAL(18, 2), 0) AS PriceAmount ,
         CONVERT(DECIMAL(18, 2), 0) AS MAP ,
         CONVERT(DECIMAL(18, 2), 0) AS COGS ,
         CONVERT(DECIMAL(18, 2), 0) AS NetPrice ,
         slstowh.Priority 
 FROM    dbo.PMDMAT0004 mat04
         INNER JOIN PCMFILOSALESTOWAREHOUSE slstowh ON mat04.Warehouse = slstowh.Warehouse
 WHERE   mat04.MaterialID = '" + sMaterialID.Replace("'", "''") + @"'
         AND mat04.StockStatus = '0001'
 ORDER BY CONVERT(INT, slstowh.Priority) ASC ";


                    stbMat006.Append(sQry);

                    List<Dictionary<string, object>> paramsData = new List<Dictionary<string, object>>();
                    // With no matching locations nothing is emitted here and iQty keeps the full
                    // request, so all of it becomes the remainder row.
                    paramsData = dbAccess.ExecuteToDictionary(dbParameter, ref dbOutputParameter, stbMat006.ToString(), ref errMsgBacker);

                    


                    if (paramsData.Count() > 0)
                    {


                        foreach (Dictionary<string, object> list in paramsData)
                        {


                            // Stock on hand at this location, from the Qty column aliased as
                            // StockAllocation.
                            decimal iList = decimal.Parse(list["StockAllocation"].ToString());

                            // Empty locations are skipped, and once the request is fully covered
                            // (iQty 0) no later location produces a row.
                            if (iQty != 0 && iList != 0)
                            {
                                // Example: a request of 10 against locations of 4 then 8. First 4
                                // - 10 = -6, so 4 is allocated and 6 remains. Then 8 - 6 = 2, so 6
                                // is allocated, iQty becomes 0 and any later location is skipped.
                                decimal iStockAlloc = iList - iQty;
                                if (iStockAlloc >= 0)
                                {
                                    // The location covers what is left, so the row records only
                                    // the remaining request, overwriting its on-hand figure with a
                                    // decimal.
                                    list["StockAllocation"] = iQty;
                                    iQty = 0;
                                }
                                else if (iStockAlloc <= 0 && iList != 0)
                                {

                                    // Reached only when the location falls short: all of its stock
                                    // is allocated and the shortfall, iQty minus iList, moves on
                                    // to the next location.
                                    list["StockAllocation"] = iList;
                                    iQty = Math.Abs(iStockAlloc);

                                }
                                Dictionary<string, object> newItem = new Dictionary<string, object>();
                                // Copies the query row onto the PTRALLOCATION columns in table
                                // order. It turns each value into a string, fills columns the
                                // query lacks with empty strings and drops query columns the table
                                // lacks.
                                foreach (TableStructure fieldName in dbStructure)
                                {
                                    if (list.ContainsKey(fieldName.FieldName))
                                    {
                                        newItem.Add(fieldName.FieldName, list[fieldName.FieldName].ToString());
                                    }
                                    else
                                    {
                                        newItem.Add(fieldName.FieldName, "");
                                    }
                                }
                                paramsStockAllocation.Add(newItem);
                            }  
                        }

                    }
                }

                // A positive remainder from short stock, from no locations, or from a non-"0"
                // ItemType becomes a single ItemStatus "0" row. Example: a request of 10 against
                // locations of 4 and 3 leaves iQty 3, giving StockAllocation "3".
                if (iQty > 0)
                {
                    itemStockAllocation["MaterialID"] = sMaterialID;
                    itemStockAllocation["StockAllocation"] = iQty.ToString();
                    // Price columns here hold decimal 0.00 values while the other filled fields
                    // are strings, unlike location rows, whose values were all converted to
                    // strings.
                    itemStockAllocation["PriceAmount"] = decimal.Parse("0.00");
                    itemStockAllocation["MAP"] = decimal.Parse("0.00");
                    itemStockAllocation["COGS"] = decimal.Parse("0.00");
                    itemStockAllocation["NetPrice"] = decimal.Parse("0.00");
                    itemStockAllocation["IsProductionPurchase"] = SourceType;
                    itemStockAllocation["ItemStatus"] = "0";
                    paramsStockAllocation.Add(itemStockAllocation);
                }
            }
            // An empty input list yields an empty result.
            return paramsStockAllocation;

        }
         //Untuk Susun Stock Allocation PTRPROD
        public IEnumerable<Dictionary<string, object>> PDSTRALLOCATIONPROD(string _params)
        {
            List<Dictionary<string, object>> paramsStockAllocation = new List<Dictionary<string, object>>();
            string errMsgBacker = string.Empty;
            IDatabase dbDac = DatabaseFactory.Create();

            IEnumerable<Dictionary<string, object>> _params2 = new List<Dictionary<string, object>>();
            _params2 = Core.Web.ServiceDictionary.Instance.DeserializeDictionary(_params).ToList();

            DataConfigSection dataConfigSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfigSection.DatabaseType, dataConfigSection.Server, dataConfigSection.Database, dataConfigSection.User, dataConfigSection.Password);
            DbParameter[] dbParameter = new DbParameter[0];
            DbParameter[] dbOutputParameter = new DbParameter[0];

            decimal iQty = 0;
            foreach (var x in _params2)
            {
                Dictionary<string, object> itemStockAllocation = new Dictionary<string, object>();
                IEnumerable<TableStructure> dbStructure = new List<TableStructure>();
                dbStructure = dbDac.GetTableStructure("PTRALLOCATION");
                foreach (TableStructure itemMat04 in dbStructure)
                {
                    itemStockAllocation.Add(itemMat04.FieldName, "");
                }

                StringBuilder stbMat006 = new StringBuilder();
                // The production variant treats every entry as ItemType "0", so each one is always
                // matched against stock.
                string sItemType = "0";//NORLANO-20130823-001
                // Entries here use MaterialID and Quantity keys in place of Material and
                // QuantityTransaction.
                string sMaterialID = x["MaterialID"].ToString();//NORLANO-20130823-001
                iQty = decimal.Parse(x["Quantity"].ToString());//NORLANO-20130823-001
                //LorroVex_extensions (10062013)
                //====================================
                List<WhereClause> lWhereclause = new List<WhereClause>();
                lWhereclause.Add(new WhereClause() { FieldName = "MaterialID", Operator = WhereClauseOperator.Equal, TargetValue = sMaterialID });
                string SourceType = dbDac.GetData("PMDMAT0001", lWhereclause).FirstOrDefault()["SourceType"].ToString();
                //====================================
                if (sItemType != "0")
                {
                    //nothing to do
                }
                else
                {
                    // Same location query as PDSTRALLOCATION, except that the warehouse column
                    // keeps its name Warehouse instead of the WareHouse alias.
                    string sQry = @" SELECT  mat04.MaterialID ,
         mat04.CompanyID ,
         mat04.LogisticAreaID ,
         mat04.Warehouse ,
         mat04.Storage ,
         mat04.Bin ,
         mat04.Qty AS StockAllocation ,
         '1' AS ItemStatus ,
         CONVERT(DECIMAL(18, 2), 0) AS PriceAmount ,
         CONVERT(DECIMAL(18, 2), 0) AS MAP ,
         CONVERT(DECIMAL(18, 2), 0) AS COGS ,
         CONVERT(DECIMAL(18, 2), 0) AS NetPrice ,
         slstowh.Priority 
 FROM    dbo.PMDMAT0004 mat04
         INNER JOIN PCMFILOSALESTOWAREHOUSE slstowh ON mat04.Warehouse = slstowh.Warehouse
 WHERE   mat04.MaterialID = '" + sMaterialID.Replace("'", "''") + @"'
         AND mat04.StockStatus = '0001'
 ORDER BY CONVERT(INT, slstowh.Priority) ASC ";


                    stbMat006.Append(sQry);

                    List<Dictionary<string, object>> paramsData = new List<Dictionary<string, object>>();
                    paramsData = dbAccess.ExecuteToDictionary(dbParameter, ref dbOutputParameter, stbMat006.ToString(), ref errMsgBacker);

                    if (paramsData.Count() > 0)
                    {


                        foreach (Dictionary<string, object> list in paramsData)
                        {
                            decimal iList = decimal.Parse(list["StockAllocation"].ToString());

                            // Same greedy fill as PDSTRALLOCATION: each location gives up to the
                            // remaining request in priority order until iQty reaches 0.
                            if (iQty != 0 && iList != 0)
                            {
                                decimal iStockAlloc = iList - iQty;
                                if (iStockAlloc >= 0)
                                {
                                    list["StockAllocation"] = iQty;
                                    iQty = 0;
                                }
                                else if (iStockAlloc <= 0 && iList != 0)
                                {

                                    list["StockAllocation"] = iList;
                                    iQty = Math.Abs(iStockAlloc);

                                }
                                Dictionary<string, object> newItem = new Dictionary<string, object>();
                                foreach (TableStructure fieldName in dbStructure)
                                {
                                    if (list.ContainsKey(fieldName.FieldName))
                                    {
                                        newItem.Add(fieldName.FieldName, list[fieldName.FieldName].ToString());
                                    }
                                    else
                                    {
                                        newItem.Add(fieldName.FieldName, "");
                                    }
                                }
                                paramsStockAllocation.Add(newItem);
                            }  
                        }

                    }
                }

                // Any unallocated quantity becomes one ItemStatus "0" row carrying the material's
                // SourceType.
                if (iQty > 0)
                {
                    itemStockAllocation["MaterialID"] = sMaterialID;
                    itemStockAllocation["StockAllocation"] = iQty.ToString();
                    itemStockAllocation["PriceAmount"] = decimal.Parse("0.00");
                    itemStockAllocation["MAP"] = decimal.Parse("0.00");
                    itemStockAllocation["COGS"] = decimal.Parse("0.00");
                    itemStockAllocation["NetPrice"] = decimal.Parse("0.00");
                    itemStockAllocation["IsProductionPurchase"] = SourceType;
                    itemStockAllocation["ItemStatus"] = "0";
                    paramsStockAllocation.Add(itemStockAllocation);
                }
            }
            return paramsStockAllocation;

        }
        //Untuk Insert ke PMDMAT0006
        public List<Dictionary<string, object>> PDSGENBOM(string _params)
        {
            List<Dictionary<string, object>> paramsMat6 = new List<Dictionary<string, object>>();
            IDatabase dbDac = DatabaseFactory.Create();

            string errMsgBOM = "";

            // Doubles single quotes in each comma-separated part so it stays inside its literal.
            // Parts 0 to 5 are matched as BackerID, ColorID, RPID and EffectID, then used as the
            // CreateBy/ChangeBy user and the target MaterialID. Fewer than six parts throws
            // IndexOutOfRangeException, and a value containing a comma shifts the parts after it.
            string[] splitParam = _params.Split(',').Select(p => p.Replace("'", "''")).ToArray();
            
            // The batch deletes the target's PMDMAT0006 rows and unions matching rows of
            // PMDBOMBACKER, PMDBOMCOLOR, PMDBOMRP and PMDBOMEFCT into #tmpBOM; SELECT * with UNION
            // ALL needs one shared column layout. It then sets every BackerID to the target,
            // selects the rows numbered as Seq, inserts them with ROW_NUMBER SeqIDs and
            // yyyyMMddHHmmss stamps, and drops #tmpBOM.
            string sqlParam = @" Delete From PMDMAT0006 where MaterialID = '" + splitParam[5] + @"' SELECT * INTO #tmpBOM FROM (SELECT * FROM PMDBOMBACKER where BackerID = '" + splitParam[0] + @"' UNION All SELECT * FROM PMDBOMCOLOR where ColorID = '" + splitParam[1] + @"' UNION All SELECT * FROM PMDBOMRP where RPID = '" + splitParam[2] + @"' UNION All SELECT * FROM PMDBOMEFCT where EffectID = '" + splitParam[3] + @"') as tmp update #tmpBOM set BackerID = '" + splitParam[5] + @"' SELECT ROW_NUMBER() OVER(ORDER BY BackerID ASC) AS Seq, * From #tmpBOM Insert into PMDMAT0006 (MaterialID, SeqID, Quantity, Process, CreateBy, CreateDate, ChangeBy, ChangeDate,Price, ItemID,MaterialType ) SELECT BackerID, ROW_NUMBER() OVER(ORDER BY BackerID ASC) AS SeqID, Quantity, Process,'" + splitParam[4] + @"', (SELECT FORMAT ( GETDATE(), 'yyyyMMddHHmmss') AS CreateDate), '" + splitParam[4] + @"', (SELECT FORMAT ( GETDATE(), 'yyyyMMddHHmmss') AS ChangeDate),Price, ItemID,MaterialType  From #tmpBOM drop table #tmpBOM";

            // The only statement in the batch that returns rows is the numbered SELECT over
            // #tmpBOM; errors are reported through errMsgBOM.
            IEnumerable<Dictionary<string, object>> retval = dbDac.GetDataDictionaryByQuery(sqlParam, ref errMsgBOM);

            // No rows leaves the empty list, so callers never get null.
            if (retval.Count() > 0)
            {
                paramsMat6 = retval.ToList();
            }

            return paramsMat6;
        }
         //Untuk Insert ke PMDMAT0006  PTRPROD
        public List<Dictionary<string, object>> PDSGENBOMPROD(string _params)
        {
            List<Dictionary<string, object>> production = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> paramsMat6 = new List<Dictionary<string, object>>();
            IDatabase dbDac = DatabaseFactory.Create();

            string errMsgBOM = "";

            // Only the first comma-separated part is used, as the production document number.
            string[] splitParam = _params.Split(',').Select(p => p.Replace("'", "''")).ToArray();

            // A cursor walks the document's PTRPRODUCTIONITEM lines and copies each line's
            // PMDMAT0006 rows into @TblMat6. It adds QuantityDoc (the line quantity), QuantityProd
            // (line quantity times BOM Quantity), ItemType and Currency. SELECT * assumes
            // PMDMAT0006 has @TblMat6's first eleven columns in order. Example: a line of 5 over a
            // BOM Quantity of 2 gives QuantityProd 10; lines without BOM rows add nothing.
            string sqlParam = @" DECLARE @TblMat6 TABLE ( MaterialID Varchar(10) ,SeqID Varchar(10) ,Quantity Decimal (18,2) ,Process Varchar(4) ,CreateBy Varchar (50) 
,CreateDate Varchar (14) ,ChangeBy Varchar (50),ChangeDate Varchar (14),Price Decimal (18,2),ItemID Varchar (30),MaterialType Varchar (10), QuantityDoc Decimal (18,2), QuantityProd Decimal (18,2), 
ItemType Varchar(30), Currency Varchar(30)  ) 


declare @c_materialid varchar(10)  
declare @c_quantity Decimal (18,2)  
declare @c_itemtype varchar(10)
declare @c_currency varchar(10)  


declare cur_prod cursor for
select MaterialID, quantity,  ItemType, Currency FROM PTRPRODUCTIONITEM where DocNo= '" + splitParam[0] + @"'

OPEN cur_prod

fetch cur_prod into @c_materialid,  @c_quantity, @c_itemtype, @c_currency
while @@fetch_status = 0
BEGIN
	insert into @TblMat6
	select *, @c_quantity, @c_quantity*Quantity AS QuantityProd, @c_itemtype, @c_currency from PMDMAT0006 where MaterialID = @c_materialid

	fetch cur_prod into @c_materialid , @c_quantity, @c_itemtype, @c_currency
end

close cur_prod
deallocate cur_prod
select * from @TblMat6";

            IEnumerable<Dictionary<string, object>> retval = dbDac.GetDataDictionaryByQuery(sqlParam, ref errMsgBOM);

            if (retval.Count() > 0)
            {

                paramsMat6 = retval.ToList();
                // Each expanded BOM row is then allocated against stock; with no rows the empty
                // production list is returned unchanged.
                production = SPLITBOMPROD(paramsMat6);

            }


            return production;
        }

        //Untuk Insert ke PMDMAT0006  PTRPROD
        public List<Dictionary<string, object>> SPLITBOMPROD(List<Dictionary<string, object>> _params)
        {
            // Output rows shaped to PTRPRODSUPPORT, in input order, location rows before each
            // input row's remainder row.
            List<Dictionary<string, object>> Production = new List<Dictionary<string, object>>();
            string errMsgBacker = string.Empty;//IMPLDP13051300001 - Add BackerID 
            IDatabase dbDac = DatabaseFactory.Create();

            IEnumerable<Dictionary<string, object>> _params2 = new List<Dictionary<string, object>>();
            // Input rows come from PDSGENBOMPROD, and each must hold SeqID, Price, ItemID,
            // MaterialType, MaterialID, QuantityProd, QuantityDoc, Currency and ItemType, all read
            // through the indexer.
            _params2 = _params;

            DataConfigSection dataConfigSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfigSection.DatabaseType, dataConfigSection.Server, dataConfigSection.Database, dataConfigSection.User, dataConfigSection.Password);
            DbParameter[] dbParameter = new DbParameter[0];
            DbParameter[] dbOutputParameter = new DbParameter[0];
            // iQty, iQtyDoc and iPrice are reassigned for every input row; iPriceAmount is
            // recomputed for each location.
            decimal iQty = 0;
            decimal iQtyDoc = 0;
            decimal iPrice = 0;
            decimal iPriceAmount = 0;

            foreach (var x in _params2)
            {
                Dictionary<string, object> itemStockAllocation = new Dictionary<string, object>();
                IEnumerable<TableStructure> dbStructure = new List<TableStructure>();
                dbStructure = dbDac.GetTableStructure("PTRPRODSUPPORT");
                foreach (TableStructure itemMat04 in dbStructure)
                {
                    itemStockAllocation.Add(itemMat04.FieldName, "");
                }

                StringBuilder stbMat006 = new StringBuilder();
                string sItemType = "0";
                string sSeqID = x["SeqID"].ToString();
                string sPrice = x["Price"].ToString();
                // Per-unit price of the BOM row, later scaled by QuantityDoc.
                iPrice = decimal.Parse(x["Price"].ToString());
                string sItemID = x["ItemID"].ToString();
                string sMaterialType = x["MaterialType"].ToString();
                string sMaterialID = x["MaterialID"].ToString();
                // The amount to allocate is the scaled QuantityProd, not the per-unit BOM
                // Quantity.
                iQty = decimal.Parse(x["QuantityProd"].ToString());
                iQtyDoc = decimal.Parse(x["QuantityDoc"].ToString());
                string sCurrency = x["Currency"].ToString();
                // The production line's ItemType is copied onto every output row of this BOM row.
                string sSeqDocProdItemID = x["ItemType"].ToString();
                
                //LorroVex_extensions (10062013)
                List<WhereClause> lWhereclause = new List<WhereClause>();
                // The SourceType lookup, the stock query and the remainder row all use ItemID, not
                // MaterialID, which holds the document line's material.
                lWhereclause.Add(new WhereClause() { FieldName = "MaterialID", Operator = WhereClauseOperator.Equal, TargetValue = sItemID });
                string SourceType = dbDac.GetData("PMDMAT0001", lWhereclause).FirstOrDefault()["SourceType"].ToString();
                //====================================
                if (sItemType != "0")
                {
                    //nothing to do
                }
                else
                {
                    // Same location query shape as the allocation methods, but Qty comes back as
                    // Quantity. Empty Currency and ItemType columns are added so those keys exist
                    // and can be filled per row before the copy.
                    string sQry = @" SELECT  mat04.MaterialID ,
         mat04.CompanyID ,
         mat04.LogisticAreaID ,
         mat04.Warehouse,
         mat04.Storage ,
         mat04.Bin ,
         mat04.Qty AS Quantity ,
         '1' AS ItemStatus ,
         CONVERT(DECIMAL(18, 2), 0) AS PriceAmount ,
         CONVERT(DECIMAL(18, 2), 0) AS MAP ,
         CONVERT(DECIMAL(18, 2), 0) AS COGS ,
         CONVERT(DECIMAL(18, 2), 0) AS NetPrice ,
         slstowh.Priority ,
	   '' AS Currency ,
	   '' AS ItemType  
 FROM    dbo.PMDMAT0004 mat04
         INNER JOIN PCMFILOSALESTOWAREHOUSE slstowh ON mat04.Warehouse = slstowh.Warehouse
 WHERE   mat04.MaterialID = '" + sItemID.Replace("'", "''") + @"'
         AND mat04.StockStatus = '0001'
 ORDER BY CONVERT(INT, slstowh.Priority) ASC ";

                    stbMat006.Append(sQry);

                    List<Dictionary<string, object>> paramsData = new List<Dictionary<string, object>>();
                    paramsData = dbAccess.ExecuteToDictionary(dbParameter, ref dbOutputParameter, stbMat006.ToString(), ref errMsgBacker);
                    if (paramsData.Count() > 0)
                    {


                        foreach (Dictionary<string, object> list in paramsData)
                        {
                            decimal iList = decimal.Parse(list["Quantity"].ToString());
                            // Total price of this BOM row, QuantityDoc times per-unit Price; it is
                            // shared out across locations by allocated quantity.
                            iPriceAmount = iQtyDoc * iPrice;

                            if (iQty != 0 && iList != 0)
                            {
                                decimal iStockAlloc = iList - iQty;
                                if (iStockAlloc >= 0)
                                {
                                    list["Quantity"] = iQty;
                                    iQty = 0;
                                }
                                else if (iStockAlloc <= 0 && iList != 0)
                                {

                                    list["Quantity"] = iList;
                                    iQty = Math.Abs(iStockAlloc);

                                }
                                // The cast unboxes safely because both branches store a decimal,
                                // and QuantityProd can't be zero here, since that leaves iQty 0
                                // and skips the branch. Example: QuantityDoc 5, Price 2 and
                                // QuantityProd 10 give iPriceAmount 10; locations of 6 then 7
                                // receive 6 and 4, priced 10*6/10 = 6 and 10*4/10 = 4.
                                list["PriceAmount"] = iPriceAmount * (decimal)list["Quantity"] / decimal.Parse(x["QuantityProd"].ToString());
                                list["Currency"] = sCurrency;
                                list["ItemType"] = sSeqDocProdItemID;
                                Dictionary<string, object> newItem = new Dictionary<string, object>();
                                // Copies onto the PTRPRODSUPPORT columns, converting values to
                                // strings and filling absent columns with empty strings.
                                foreach (TableStructure fieldName in dbStructure)
                                {
                                    if (list.ContainsKey(fieldName.FieldName))
                                    {
                                        newItem.Add(fieldName.FieldName, list[fieldName.FieldName].ToString());
                                    }
                                    else
                                    {
                                        newItem.Add(fieldName.FieldName, "");
                                    }
                                }
                                Production.Add(newItem);
                            }
                        }

                    }
                }

                // The unallocated remainder becomes an ItemStatus "0" row with PriceAmount 0, so
                // the location prices add up only to the allocated share. With stock of 6 and 3 in
                // the example above, those rows price at 6 and 3 and this row holds 1. Indexer
                // assignment adds any key PTRPRODSUPPORT lacks, so this row can carry keys beyond
                // the table's columns.
                if (iQty > 0)
                {
                    itemStockAllocation["MaterialID"] = sItemID;
                    itemStockAllocation["StockAllocation"] = iQty.ToString();
                    itemStockAllocation["PriceAmount"] = decimal.Parse("0.00");
                    itemStockAllocation["MAP"] = decimal.Parse("0.00");
                    itemStockAllocation["COGS"] = decimal.Parse("0.00");
                    itemStockAllocation["NetPrice"] = decimal.Parse("0.00");
                    itemStockAllocation["IsProductionPurchase"] = SourceType;
                    itemStockAllocation["ItemStatus"] = "0";
                    itemStockAllocation["Currency"] = sCurrency;
                    itemStockAllocation["ItemType"] = sSeqDocProdItemID;
                    itemStockAllocation["Quantity"] = iQty.ToString();
                    Production.Add(itemStockAllocation);
                }
            }
            // Rows for all BOM rows, with each component's remainder row following its location
            // rows.
            return Production;

        }
    }
}
