/*
 * Checks the two XML layouts GetDSFromXML reads, its answer to unclosed XML, and how the static
 * IsRequestSucc maps a result to 0, 1 or 2.
 */
using System.Data;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Xunit;

namespace Peldavia.MapgisK9.GisSever.Client.Tests
{
    public class ResultTests
    {
        [Fact]
        public void NetFormXmlGivesTableWithRows()
        {
            DataSet ds;
            // In the default layout, repeated elements form one table named after them, with one
            // row each and a column for each child.
            new GisSeverClient().GetDSFromXML("<Layers><Layer><name>roads</name></Layer><Layer><name>rivers</name></Layer></Layers>", out ds);

            DataTable table = ds.Tables["Layer"];
            Assert.Equal(new[] { "roads", "rivers" }, new[] { table.Rows[0]["name"], table.Rows[1]["name"] });
        }

        [Fact]
        public void SelfDefinedXmlGivesOneRowTablePerElement()
        {
            DataSet ds;
            // With true, each child of the root becomes its own one-row table. Values come back
            // trimmed, so "roads " gives "roads".
            new GisSeverClient().GetDSFromXML("<xmlDocument><Layer><name>roads </name><kind>line </kind></Layer>"
                + "<Map><title>world </title></Map></xmlDocument>", out ds, true);

            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(("Layer", "roads", "line"), (ds.Tables[0].TableName, ds.Tables[0].Rows[0]["name"], ds.Tables[0].Rows[0]["kind"]));
            Assert.Equal(("Map", 1, "world"), (ds.Tables[1].TableName, ds.Tables[1].Rows.Count, ds.Tables[1].Rows[0]["title"]));
        }

        [Fact]
        public void UnclosedXmlGivesNull()
        {
            DataSet ds;
            new GisSeverClient().GetDSFromXML("<Layers><Layer><name>roads</name>", out ds);
            // Malformed XML sets the out DataSet to null instead of throwing.
            Assert.Null(ds);
        }

        [Fact]
        public void IsRequestSuccTellsFailureSuccessAndUnsettled()
        {
            BaseResultInfo failed = new BaseResultInfo();
            failed.SetBaseResultInfo("ErrUnknown", (int)ErrFlags.ERROR_FLG);

            // Null and ERROR_FLG give 0, a default result gives 1, and unsettled gives 2.
            Assert.Equal(0, GisSeverClient.IsRequestSucc(null));
            Assert.Equal(0, GisSeverClient.IsRequestSucc(failed));
            Assert.Equal(1, GisSeverClient.IsRequestSucc(new BaseResultInfo()));
            Assert.Equal(2, GisSeverClient.IsRequestSucc(new BaseResultInfo { unsettled = true }));
        }
    }
}
