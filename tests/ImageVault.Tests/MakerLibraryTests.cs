using System;
using System.Data;
using Se.AlteTec;
using Se.AlteTec.Data;
using Xunit;

namespace ImageVault.Tests
{
	public class MakerLibraryTests
	{
		public class Album
		{
			public string Name { get { return "Summer"; } }
			public Album Parent { get { return null; } }
		}

		[Fact]
		public void BindEvaluatorFillsPropertiesAndTableValues()
		{
			Assert.Equal("Album Summer", BindEvaluator.Eval("Album <%#Name%>", new Album()));
			Assert.Equal("Summer", BindEvaluator.GetValue("Name", new Album()));
			HashtableString data = HashtableString.Parse("title=Sea", "=", ",");
			Assert.Equal("Image: Sea", BindEvaluator.Eval("Image: <%#title%>", data));
			Assert.Contains("Missing not found", BindEvaluator.Eval("<%#Missing%>", new Album()));
		}

		[Fact]
		public void SqlUtilReadsNullsAsTheCallerAsks()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Count", typeof(int));
			table.Rows.Add(DBNull.Value, DBNull.Value);
			table.Rows.Add("Sea", 3);
			SqlUtil sqlUtil = new SqlUtil(table.CreateDataReader());
			Assert.True(sqlUtil.Read());
			Assert.Null(sqlUtil.GetString("Name"));
			Assert.Equal(-1, sqlUtil.GetInt32("Count", -1));
			Assert.True(sqlUtil.GetNullableDateTime("Count").IsNull);
			Assert.True(sqlUtil.Read());
			Assert.Equal("Sea", sqlUtil.GetString("Name"));
			Assert.Equal(3, sqlUtil.GetInt32("Count"));
			Assert.False(sqlUtil.Read());
		}

		[Fact]
		public void SqlUtilEncodesTextAndDatesForInlineSql()
		{
			Assert.Equal("O''Brien''s", SqlUtil.SqlEncode("O'Brien's"));
			DateTime date = new DateTime(2008, 3, 9, 14, 5, 6, 7);
			Assert.Equal("CONVERT(datetime,'20080309',112)", SqlUtil.SqlEncodeDateTime(date, false));
			Assert.Equal("CONVERT(datetime,'2008-03-09 14:05:06.007',121)", SqlUtil.SqlEncodeDateTime(date, true));
		}
	}
}
