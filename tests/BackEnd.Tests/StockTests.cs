/*
 * Checks how sales and production demand for a material is allocated across warehouses, and how a
 * bill of materials is generated and split into production lines. The constructor seeds M1 with 10
 * units each in WH1 and WH2 at stock status 0001, 99 units in WH3 at status 0002, and priorities
 * 10, 9 and 1. Allocated turns each result row into a warehouse:allocation:status string for
 * comparison.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Implementation.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class StockTests : DatabaseTest
    {
        public StockTests()
        {
            Run(@"INSERT INTO PMDMAT0001 (MaterialID, SourceType) VALUES ('M1', 'PUR');
                  INSERT INTO PMDMAT0004 (MaterialID, CompanyID, Warehouse, Qty, StockStatus) VALUES
                    ('M1', 'C1', 'WH1', 10, '0001'), ('M1', 'C1', 'WH2', 10, '0001'), ('M1', 'C1', 'WH3', 99, '0002');
                  INSERT INTO PCMFILOSALESTOWAREHOUSE (Warehouse, Priority) VALUES ('WH1', '10'), ('WH2', '9'), ('WH3', '1')");
        }

        private static IEnumerable<string> Allocated(IEnumerable<Dictionary<string, object>> rows, string warehouse)
        {
            return rows.Select(row => row[warehouse] + ":" + row["StockAllocation"] + ":" + row["ItemStatus"]);
        }

        [Fact]
        public void StockIsAllocatedAcrossWarehousesByPriority()
        {
            // For 15 units, WH2 (priority 9) is used before WH1 (priority 10) and gives all 10,
            // then WH1 gives the remaining 5. WH3, the only row at status 0002, is not used
            // despite holding 99. Production demand of 4 fits in WH2 alone, so exactly one row is
            // expected.
            Assert.Equal(new[] { "WH2:10:1", "WH1:5:1" }, Allocated(LoadDataSet.Instance.PDSTRALLOCATION(@"[{""ItemType"":""0"",""Material"":""M1"",""QuantityTransaction"":""15""}]"), "WareHouse"));
            var production = LoadDataSet.Instance.PDSTRALLOCATIONPROD(@"[{""MaterialID"":""M1"",""Quantity"":4}]").Single();
            Assert.Equal(new object[] { "WH2", "4", "1", "M1" }, new[] { production["WareHouse"], production["StockAllocation"], production["ItemStatus"], production["MaterialID"] });
        }

        [Fact]
        public void WhatTheWarehousesLackIsLeftToPurchaseOrProduction()
        {
            var rows = LoadDataSet.Instance.PDSTRALLOCATION(@"[{""ItemType"":""0"",""Material"":""M1"",""QuantityTransaction"":""25""}]").ToList();

            // For 25 units against 20 in stock, WH2 and WH1 give 10 each. A third row with no
            // warehouse carries the 5 short at status 0, with IsProductionPurchase taken from M1's
            // source type PUR.
            Assert.Equal(new[] { "WH2:10:1", "WH1:10:1", ":5:0" }, Allocated(rows, "WareHouse"));
            Assert.Equal("PUR", rows[2]["IsProductionPurchase"]);
        }

        [Fact]
        public void BillOfMaterialsIsGeneratedAndSplitForProduction()
        {
            // Backer B1, colour CO1 and effect EF1 each have one component, and RP1 has none. FG1
            // already has an item OLD saved in PMDMAT0006.
            Run(@"INSERT INTO PMDBOMBACKER (BackerID, ItemID, Quantity, Process, Price, MaterialType) VALUES ('B1', 'M1', 2, 'P1', 5, 'RAW');
                  INSERT INTO PMDBOMCOLOR (ColorID, ItemID, Quantity, Process, Price, MaterialType) VALUES ('CO1', 'I2', 1, 'P2', 3, 'RAW');
                  INSERT INTO PMDBOMEFCT (EffectID, ItemID, Quantity, Process, Price, MaterialType) VALUES ('EF1', 'I3', 1, 'P3', 7, 'RAW');
                  INSERT INTO PMDMAT0006 (MaterialID, SeqID, ItemID) VALUES ('FG1', '1', 'OLD')");

            // The arguments are backer, colour, RP1, effect, creating user and finished good.
            // Every returned row carries the finished good as BackerID.
            var bom = LoadDataSet.Instance.PDSGENBOM("B1,CO1,RP1,EF1,ann,FG1");

            Assert.Equal(new[] { "FG1", "FG1", "FG1" }, Column(bom, "BackerID"));
            // OLD is gone: exactly the three generated items are saved, each with the creating
            // user and a 14-character CreateDate.
            var saved = Query("SELECT * FROM PMDMAT0006 ORDER BY ItemID");
            Assert.Equal(new[] { "I2", "I3", "M1" }, Column(saved, "ItemID"));
            Assert.All(saved, row => Assert.Equal(new object[] { "FG1", "ann", 14 }, new[] { row["MaterialID"], row["CreateBy"], row["CreateDate"].ToString().Length }));
            // tmpBOM must not be left behind. Creating it before a second run checks that the run
            // still returns three rows and that PMDMAT0006 ends with three items, not six.
            Assert.Empty(Query("SELECT name FROM sqlite_master WHERE name = 'tmpBOM'"));
            Run("CREATE TABLE tmpBOM (BackerID VARCHAR(100))");
            Assert.Equal(3, LoadDataSet.Instance.PDSGENBOM("B1,CO1,RP1,EF1,ann,FG1").Count);
            Assert.Equal(3, Query("SELECT * FROM PMDMAT0006").Count);

            // The saved M1 line is copied and given production quantity 12, document quantity 6, a
            // currency and an item type.
            var lines = saved.Where(row => (string)row["ItemID"] == "M1")
                .Select(row => new Dictionary<string, object>(row) { ["QuantityProd"] = 12, ["QuantityDoc"] = 6, ["Currency"] = "IDR", ["ItemType"] = "01" }).ToList();
            var split = LoadDataSet.Instance.SPLITBOMPROD(lines);
            // The 12 units are split as 10 from WH2 and 2 from WH1. The expected PriceAmount
            // values, 25 and 5, keep the same 10 to 2 ratio.
            Assert.Equal(new[] { "WH2:10:25:IDR", "WH1:2:5:IDR" }, split.Select(row => row["Warehouse"] + ":" + row["Quantity"] + ":" + row["PriceAmount"] + ":" + row["Currency"]));
        }
    }
}
